/*
 * Contract for fetching the current users and returning the local AppUser list, as
 * AppUserTaskDriverClient does.
 */
using System.Collections.Generic;
using fr_ixvitor_gind_model;
using System.Net.Http;
using obtaza;
using System.Threading.Tasks;

namespace fenrato
{
    public interface IAppUserTask
    {
        Task<List<AppUser>> refreshUsers();

    }
}
