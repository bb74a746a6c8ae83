/*
 * Asks the server at address to run a detection strategy on a process instance and returns the
 * parsed detectResponse. The request body {"processInstanceId": ..., "strategy": {"name": ...,
 * "class": ...}} is posted to address/detection/detect.
 */
using System;
using System.Net.Http;
using System.Text;
using gind_csharp_utils;
using gind_csharp_driver_rest;
using fr_ixvitor_gind_model;
using Newtonsoft.Json.Linq;

namespace obtaza
{
    public class DetectDriverClient : IDetect
    {
        private readonly HttpClient client = new HttpClient();
        private string address;
        private SystemUser user;

        public DetectDriverClient(String address, SystemUser user)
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

        public async System.Threading.Tasks.Task<detectResponse> detect(DetectionStrategy strategy, string processInstanceId)
        {
            JObject request = new JObject(
                new JProperty("processInstanceId", processInstanceId),
                new JProperty("strategy", new JObject(new JProperty("name", strategy.getName()), new JProperty("class", strategy.getClass()))));
            // The user's headers are set on this instance's client before each request, through
            // HTTPClientUtil.
            HTTPClientUtil.setHTTPHeader(client, user);
            StringContent content = new StringContent(request.ToString(), Encoding.UTF8, "application/json");
            HttpResponseMessage response = await client.PostAsync(address + "/detection/detect", content);
            string responseString = await response.Content.ReadAsStringAsync();
            // Only 200 counts as success. Any other status, including other 2xx codes, throws with
            // the status and the server's text.
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                throw new Exception(response.StatusCode + ": " + responseString);
            }
            return JSONMarshaller.unmarshall<detectResponse>(responseString);
        }
    }
}
