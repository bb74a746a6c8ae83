using System;
using System.Collections.Generic;
using fr_ixvitor_gind_model;
using obtaza;
using System.Threading.Tasks;

namespace fenrato
{
    public class AppUser
    {
        public user user { get; set; }
        /// <summary>
        /// The getter hands out the list itself, not a copy. Only addOrReplaceInTodoList and
        /// findTaskById take its lock.
        /// </summary>
        public List<AppTask> todoList { get; } = new List<AppTask>();
        private AppTaskListener taskListener;
        public IUsers driverUser { get; }
        public ITasks driverTask { get; }

        public AppUser(fr_ixvitor_gind_model.user user, IUsers driverUser, ITasks driverTask)
        {
            this.user = user;
            this.driverUser = driverUser;
            this.driverTask = driverTask;
        }
        public string getId()
        {
            return this.user.userId;
        }
        public string getUserName()
        {
            return this.user.userName;
        }
        public userManagedOrganisation[] getManagedOrganisations()
        {
            return this.user.managedOrganisation;
        }

        public void affectTaskListener(AppTaskListener taskListener)
        {
            this.taskListener = taskListener;
            this.taskListener.affectUser(this);
        }

        public AppTaskListener getTaskListener()
        {
            return this.taskListener;
        }
        public Task<bool> login(bool subscribeOnTask=true)
        {
            // With subscription, the listener's callbackAddress is sent, and it is set only once
            // the listener has started. Without subscription, null is sent.
            if (subscribeOnTask)
            {
                if (this.taskListener == null)
                {
                    throw new Exception("TaskReceiver must be set to subscribe on task");
                }
                return driverUser.login(user, taskListener.callbackAddress);
            }
            else
            {
                return driverUser.login(user, null);
            }
        }
        public Task<bool> logout()
        {
            return driverUser.logout(user);
        }
        public async Task<List<AppTask>> refreshTodoList()
        {
            // Each returned entry becomes a new AppTask carrying its status and replaces any entry
            // with the same id. Tasks no longer returned stay in the list, and a null or empty
            // result leaves the list unchanged.
            getTasksResponseTaskWithStatus[] tasks =  await driverTask.getTodoList(user);
            if (tasks != null && tasks.Length > 0)
            {
                foreach (getTasksResponseTaskWithStatus task in tasks)
                {
                    AppTask appTask = new AppTask(task.task, this);
                    appTask.status = task.status;
                    this.addOrReplaceInTodoList(appTask);
                }
            }
            return this.todoList;
        }

        public void addOrReplaceInTodoList(AppTask task)
        {
            lock (this.todoList)
            {
                // findTaskById takes the same lock again. A C# lock can be re-entered by the
                // thread holding it, so this does not block.
                var oldTask = this.findTaskById(task.getId());
                if (oldTask != null)
                {
                    // Replaces the entry at the old task's index, so order is kept. For example,
                    // [a, b, c] with a new b gives [a, b', c].
                    this.todoList[this.todoList.FindIndex(t => t == oldTask)] = task;
                }
                else
                {
                    this.todoList.Add(task);
                }
            }
        }
        public AppTask findTaskById(string taskId)
        {
            lock (this.todoList)
            {
                foreach (AppTask appTask in this.todoList)
                {
                    if (appTask.getId().Equals(taskId))
                    {
                        return appTask;
                    }
                }
            }
            return null;
        }
        public void updateTask(AppTask task, fr_ixvitor_gind_model.StatusType2 status)
        {
            // Unlike AppTask.updateTask, this takes the status as an argument and leaves the
            // AppTask's status property untouched.
            driverTask.updateTask(task.getTask(), user.userId, status);
        }
    }
}
