using gind_csharp_driver_rest;
using System;
using System.Net.Http;
using System.Text;
using gind_csharp_utils;
using fr_ixvitor_gind_model;

namespace obtaza
{
    public class UsersDriverClient : IUsers
    {
        /// <summary>
        /// Each request method calls setHTTPHeader on this client with this.user before posting.
        /// </summary>
        private readonly HttpClient client = new HttpClient();
        private string address;
        private SystemUser user;

        /// <summary>
        /// Both arguments are required; a null throws immediately.
        /// </summary>
        public UsersDriverClient(String address, SystemUser user)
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

        public async System.Threading.Tasks.Task<user[]> getUsers()
        {
            // No fields are set on this request, so the body is the marshalled form of an empty
            // getUsers object.
            getUsers request = new getUsers();
            HTTPClientUtil.setHTTPHeader(client, user);
            StringContent content = new StringContent(JSONMarshaller.marshall(request), Encoding.UTF8, "application/json");
            HttpResponseMessage response = await client.PostAsync(address + "/connector/todolist/getUsers", content);
            string responseString = await response.Content.ReadAsStringAsync();
            // Any status other than 200 becomes an exception, including other 2xx codes such as
            // 201 or 204.
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                throw new Exception(response.StatusCode + ": " + responseString);
            }
            getUsersResponse usersResponse = JSONMarshaller.unmarshall<getUsersResponse>(responseString);
            // The user array from the parsed response is returned as it is.
            return usersResponse.user;
        }

        /// <summary>
        /// The user parameter shadows the field; only its userId is sent, while the request headers
        /// come from this.user, the SystemUser.
        /// </summary>
        public async System.Threading.Tasks.Task<Boolean> login(user user, String callbackAddress)
        {
            login request = new login();
            // A null user argument throws a NullReferenceException here, before any header is set
            // or request is sent.
            request.userId = user.userId;
            request.callbackAddress = callbackAddress;
            HTTPClientUtil.setHTTPHeader(client, this.user);
            StringContent content = new StringContent(JSONMarshaller.marshall(request), Encoding.UTF8, "application/json");
            HttpResponseMessage response = await client.PostAsync(address + "/connector/todolist/login", content);
            string responseString = await response.Content.ReadAsStringAsync();
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                throw new Exception(response.StatusCode + ": " + responseString);
            }
            // The parsed response is ignored; true means the server returned 200 with a parseable
            // body.
            loginResponse loginResponse = JSONMarshaller.unmarshall<loginResponse>(responseString);
            return true;
        }

        /// <summary>
        /// Same as login: the target userId comes from the parameter and the request headers from
        /// the client's SystemUser.
        /// </summary>
        public async System.Threading.Tasks.Task<Boolean> logout(user user)
        {
            logout request = new logout();
            // Unlike login, no callbackAddress is sent; only the userId goes in the body.
            request.userId = user.userId;
            HTTPClientUtil.setHTTPHeader(client, this.user);
            StringContent content = new StringContent(JSONMarshaller.marshall(request), Encoding.UTF8, "application/json");
            HttpResponseMessage response = await client.PostAsync(address + "/connector/todolist/logout", content);
            string responseString = await response.Content.ReadAsStringAsync();
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                throw new Exception(response.StatusCode + ": " + responseString);
            }
            // The result is discarded, so a 200 response with an unparseable body still fails the
            // call.
            logoutResponse logoutResponse = JSONMarshaller.unmarshall<logoutResponse>(responseString);
            return true;
        }
    }
}
