using System;
using System.Net.Http;
using System.Text;
using gind_csharp_utils;
using gind_csharp_driver_rest;
using fr_ixvitor_gind_model;

namespace obtaza
{
    public class TasksDriverClient : ITasks
    {
        private readonly HttpClient client = new HttpClient();
        private string address;
        private SystemUser user;

        public TasksDriverClient(String address, SystemUser user)
        {
            if (address == null)
            {
                throw new Exception("address cannot be null !!!");
            }
            if (user == null)
            {
                throw new Exception("user cannot be null !!!");
            }
            this.address = address;
            this.user = user;
        }

        /// <summary>
        /// The user parameter only chooses whose list is fetched. It hides the field, so the
        /// headers must use this.user.
        /// </summary>
        public async System.Threading.Tasks.Task<getTasksResponseTaskWithStatus[]> getTodoList(user user)
        {
            getTasks request = new getTasks() { userId = user.userId };
            HTTPClientUtil.setHTTPHeader(client, this.user);
            StringContent content = new StringContent(JSONMarshaller.marshall(request), Encoding.UTF8, "application/json");
            HttpResponseMessage response = await client.PostAsync(address + "/connector/todolist/getTasks", content);
            string responseString = await response.Content.ReadAsStringAsync();
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                throw new Exception(response.StatusCode + ": " + responseString);
            }
            // Only the taskWithStatus array of the response is returned.
            return JSONMarshaller.unmarshall<getTasksResponse>(responseString).taskWithStatus;
        }

        public async System.Threading.Tasks.Task<bool> updateTask(task task, string userId, StatusType2 statusTask)
        {
            // The whole task object goes into the request, together with the user id and the new
            // status.
            updateTask request = new updateTask() { task = task, userId = userId, status = statusTask };
            HTTPClientUtil.setHTTPHeader(client, this.user);
            StringContent content = new StringContent(JSONMarshaller.marshall(request), Encoding.UTF8, "application/json");
            HttpResponseMessage response = await client.PostAsync(address + "/connector/todolist/updateTask", content);
            string responseString = await response.Content.ReadAsStringAsync();
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                throw new Exception(response.StatusCode + ": " + responseString);
            }
            // The response text is used only for the error message, and success returns true.
            return true;
        }
    }
}
