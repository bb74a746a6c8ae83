/*
 * Drives sensors on the server at address: Sensor nodes are found through the ModelsDriverClient,
 * filtered by protocol, then started, stopped or fed JSON events. Every server call goes through
 * post, which sets the user's headers, sends the JSON and throws unless the status is 200.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Xml;
using gind_csharp_utils;
using gind_csharp_driver_rest;
using fr_ixvitor_gind_model;
using Newtonsoft.Json.Linq;

namespace obtaza
{
    public class EventsDriverClient : IEvents
    {
        private readonly HttpClient client = new HttpClient();
        private string address;
        private SystemUser user;
        private ModelsDriverClient modelDriver;

        public EventsDriverClient(String address, SystemUser user, ModelsDriverClient modelDriver)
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
            // modelDriver is not checked for null; only findSensorsByProtocol uses it.
            this.modelDriver = modelDriver;
        }

        /// <summary>
        /// Sensors are the model's Sensor nodes; each one's protocol property decides its protocol.
        /// </summary>
        public async System.Threading.Tasks.Task<RealSensor[]> findSensorsByProtocol(Protocol protocol)
        {
            node[] nodes = await modelDriver.getNodesByTypesAndOrProperties(new XmlQualifiedName[] { new XmlQualifiedName("Sensor", QNameUtil.COLLAB_NS) });
            List<RealSensor> sensors = new List<RealSensor>();
            foreach (node n in nodes)
            {
                // Sensors keep the order of the returned nodes, and when none match the protocol
                // the result is an empty array.
                RealSensor sensor = new RealSensor(n, null);
                if (sensor.getProtocol() == protocol)
                {
                    sensors.Add(sensor);
                }
            }
            return sensors.ToArray();
        }

        public async System.Threading.Tasks.Task<bool> startSensors(RealSensor[] sensors)
        {
            // Sensors are started one at a time. The first failure throws, which leaves earlier
            // sensors started and later ones untouched, so a result of true means every call
            // succeeded.
            foreach (RealSensor sensor in sensors)
            {
                await startSensor(sensor);
            }
            return true;
        }

        public async System.Threading.Tasks.Task<bool> stopSensors(RealSensor[] sensors)
        {
            // Same as startSensors: sensors are stopped in order, and the first failure throws.
            foreach (RealSensor sensor in sensors)
            {
                await stopSensor(sensor);
            }
            return true;
        }

        public System.Threading.Tasks.Task<bool> startSensor(RealSensor sensor)
        {
            // The body is just {"sensorId": id}; stopSensor posts the same shape to /sensors/stop.
            return post("/sensors/start", new JObject(new JProperty("sensorId", sensor.getNode().id)));
        }

        public System.Threading.Tasks.Task<bool> stopSensor(RealSensor sensor)
        {
            return post("/sensors/stop", new JObject(new JProperty("sensorId", sensor.getNode().id)));
        }

        public System.Threading.Tasks.Task<bool> sendEventOnJSONConnector(RealSensor sensor, position1 position = null, dataBody bodyEvent = null, dataPresence presenceEvent = null, dataSmoke smokeEvent = null)
        {
            // Each payload that is given is marshalled to JSON and attached under its own key.
            // Null payloads are left out, so with none given the event carries only the sensorId.
            // The marshalled text must be a JSON object for JObject.Parse.
            JObject eventObject = new JObject(new JProperty("sensorId", sensor.getNode().id));
            if (position != null) eventObject["position"] = JObject.Parse(JSONMarshaller.marshall(position));
            if (bodyEvent != null) eventObject["body"] = JObject.Parse(JSONMarshaller.marshall(bodyEvent));
            if (presenceEvent != null) eventObject["presence"] = JObject.Parse(JSONMarshaller.marshall(presenceEvent));
            if (smokeEvent != null) eventObject["smoke"] = JObject.Parse(JSONMarshaller.marshall(smokeEvent));
            return post("/connector/json/sendEvent", eventObject);
        }

        public bool isSimulation()
        {
            // Throws a NullReferenceException until a use case context has been loaded on the
            // user, for example by MetaModelsDriverClient.getUsecaseContext.
            return user.getUsecaseContext().projectMode == ProjectMode.Simulate;
        }

        private async System.Threading.Tasks.Task<bool> post(string route, JObject request)
        {
            HTTPClientUtil.setHTTPHeader(client, user);
            StringContent content = new StringContent(request.ToString(), Encoding.UTF8, "application/json");
            HttpResponseMessage response = await client.PostAsync(address + route, content);
            string responseString = await response.Content.ReadAsStringAsync();
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                throw new Exception(response.StatusCode + ": " + responseString);
            }
            // The response text is read only for the error message, and success returns true.
            return true;
        }
    }
}
