using System;
using fr_ixvitor_gind_model;
using System.Collections.Generic;
using System.Net.Http;
using obtaza;
using System.Threading.Tasks;

namespace fenrato
{
    public class AppUserTaskDriverClient : IAppUserTask
    {
        private static readonly HttpClient client = new HttpClient();
        private IUsers driverUsers;
        private ITasks driverTasks;
        private List<AppUser> users = new List<AppUser>();
        public AppUserTaskDriverClient(IUsers driverUsers, ITasks driverTasks)
        {
            this.driverUsers = driverUsers;
            this.driverTasks = driverTasks;
        }
        public async Task<List<AppUser>> refreshUsers()
        {
            user[] driverUsers = await this.driverUsers.getUsers();
            // For example, local u1, u2 and driver result u2, u3 remove u1, keep u2 with its
            // record replaced, and add u3.
            users.RemoveAll(u => Array.Find(driverUsers, d => d.userId == u.getId()) == null);
            foreach (user user in driverUsers)
            {
                AppUser appUser = findUserById(user.userId);
                if (appUser != null)
                {
                    appUser.user = user;
                } else
                {
                    appUser = new AppUser(user, this.driverUsers, driverTasks);
                    users.Add(appUser);
                }
            }
            return users;
        }
        /// <summary>
        /// Linear search by id. Returns null when no user matches.
        /// </summary>
        public AppUser findUserById(string userId)
        {
            foreach (AppUser user in users)
            {
                if (user.getId().Equals(userId))
                {
                    return user;
                }
            }
            return null;
        }
    }
}
