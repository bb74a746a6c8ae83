/*
 * Pairs a received task with its owning AppUser and a last known status, and pushes status changes
 * through that user's ITasks driver. updateTask sends the current status property with the user's
 * id, so status must be set before it is called.
 */
using fr_ixvitor_gind_model;
using obtaza;

namespace fenrato
{
    public class AppTask
    {
        private task task;
        private ITasks driverTasks;
        public StatusType2 status { get; set; }
        public AppUser user { get; }

        public AppTask(task task, AppUser user)
        {
            this.task = task;
            this.user = user;
            this.driverTasks = user.driverTask;
        }

        public string getId()
        {
            return this.task.taskId;
        }
        public task getTask()
        {
            return this.task;
        }

        public void updateTask()
        {
            driverTasks.updateTask(task, this.user.getId(), status);
            this.status = status;
        }

    }
}
