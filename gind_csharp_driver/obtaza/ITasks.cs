using fr_ixvitor_gind_model;
using System.Threading.Tasks;

namespace obtaza
{
    public interface ITasks
    {
        Task<getTasksResponseTaskWithStatus[]> getTodoList(user user);
        /// <summary>
        /// statusTask is the status the task moves to on behalf of userId.
        /// </summary>
        Task<bool> updateTask(task task, string userId, StatusType2 statusTask);
    }
}
