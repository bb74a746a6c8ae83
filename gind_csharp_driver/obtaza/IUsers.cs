/*
 * Declares login with an optional callback address, logout, and listing all users.
 */
using fr_ixvitor_gind_model;
using System.Threading.Tasks;

namespace obtaza
{
    public interface IUsers
    {
        Task<bool> login(user user, string callbackAddress);
        Task<bool> logout(user user);
        Task<user[]> getUsers();
    }
}
