/*
 * Loads the use case context for a knowledge space and collaboration from the server and stores it
 * on the SystemUser. setProjectMode then changes the mode in that stored context.
 */
using System;
using System.Net.Http;
using System.Text;
using gind_csharp_utils;
using gind_csharp_driver_rest;
using Newtonsoft.Json.Linq;

namespace obtaza
{
    public class MetaModelsDriverClient : IMetaModels
    {
        private readonly HttpClient client = new HttpClient();
        private string address;
        private SystemUser user;

        public MetaModelsDriverClient(String address, SystemUser user)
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
        /// The loaded context is kept on the SystemUser, where the other clients read it.
        /// </summary>
        public async System.Threading.Tasks.Task<UsecaseContext> getUsecaseContext(string knowledgeSpaceName, string collobarationName)
        {
            // The collobarationName argument is sent under the key collaborationName.
            JObject request = new JObject(new JProperty("knowledgeSpaceName", knowledgeSpaceName), new JProperty("collaborationName", collobarationName));
            HTTPClientUtil.setHTTPHeader(client, user);
            StringContent content = new StringContent(request.ToString(), Encoding.UTF8, "application/json");
            HttpResponseMessage response = await client.PostAsync(address + "/generic-application/usecases/getUsecaseContext", content);
            string responseString = await response.Content.ReadAsStringAsync();
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                throw new Exception(response.StatusCode + ": " + responseString);
            }
            // The context is stored only after a 200 response, so a failed call leaves the user's
            // previous context in place.
            UsecaseContext usecaseContext = JSONMarshaller.unmarshall<UsecaseContext>(responseString);
            user.setUsecaseContext(usecaseContext);
            return usecaseContext;
        }

        public void setProjectMode(ProjectMode mode)
        {
            // Changes only the local context and sends no request to the server. Clients sharing
            // this SystemUser, such as EventsDriverClient.isSimulation, see the new mode. Throws a
            // NullReferenceException until a context has been loaded.
            user.getUsecaseContext().projectMode = mode;
        }
    }
}
