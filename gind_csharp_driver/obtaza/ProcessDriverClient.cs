/*
 * Wraps a process server for one user. deduce posts a strategy to the deduction route and returns
 * its reports, deploy and undeploy add or remove a process service, and the remaining calls act on
 * one process instance by its id. runASync chains these steps: when the request names no endpoint
 * it first deploys the sampled process, then posts the request over REST and sends the same
 * request, now carrying input data, as SOAP to the endpoint. The address, websocket port and user
 * fixed at construction feed the URLs and headers. Most REST calls follow one pattern: set
 * headers, send, read the body as text, throw on any status but 200, then unmarshal.
 */
using gind_csharp_driver_rest;
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;
using System.Text;
using System.Net;
using System.Xml;
using System.Collections.Generic;
using System.Linq;
using gind_csharp_utils;
using fr_ixvitor_gind_model;

namespace obtaza
{
    /// <summary>
    /// Client for the process server's REST routes under "/r-ioga/process" plus the SOAP run
    /// endpoint. Every call sets the user's headers on this instance's own HttpClient.
    /// </summary>
    public class ProcessDriverClient : IProcess
    {
        /// <summary>
        /// One per ProcessDriverClient, so the headers set through it are this client's user's only.
        /// </summary>
        private readonly HttpClient client = new HttpClient();
        private string address;
        /// <summary>
        /// Port only, not a URL; runASync combines it with the host of address to build the
        /// websocket command endpoint header.
        /// </summary>
        private string websocket_command_service_port;
        /// <summary>
        /// Source of the HTTP headers, the collaboration and knowledge space names and the node id
        /// sent with requests.
        /// </summary>
        private SystemUser user;

        public ProcessDriverClient(String address, String websocket_command_service_port, SystemUser user)
        {
            // The three checks run before any assignment, and the fields are set nowhere else, so
            // a constructed instance never holds a null address, port or user.
            if (address == null)
            {
                throw new Exception("address cannot be null !!!");
            }
            if (websocket_command_service_port == null)
            {
                throw new Exception("websocket_command_service_port cannot be null !!!");
            }
            if (user == null)
            {
                throw new Exception("user cannot be null !!!");
            }
            this.address = address;
            this.user = user;
            this.websocket_command_service_port = websocket_command_service_port;
        }

        /// <summary>
        /// Returns the reports array from the server's reply. It throws when no strategy is given
        /// or when the status is not 200, as "NotFound: &lt;body&gt;" for example.
        /// </summary>
        public async System.Threading.Tasks.Task<report[]> deduce(SatisfactionStrategy satisfactionStrategy = null)
        {
            ProcessStrategy strategy = null;
            JObject inputDataJson = new JObject();
            
            // SET THE STRATEGY IF SPECIFIED
            if (satisfactionStrategy != null)
            {
                if (strategy == null)
                {
                    strategy = satisfactionStrategy;
                }
                else
                {
                    throw new Exception("Strategy alreday defined !!!");
                }
            }

            if (strategy == null)
            {
                throw new Exception("None strategy defined");
            }

            // SET THE INPUT DATA IF SPECIFIED
            JArray satisfactionSpecificProperties = new JArray();
            // A null or empty input list leaves satisfactionSpecificProperties as an empty array,
            // which is still sent.
            if ((strategy.getSpecificInputs() != null) && (strategy.getSpecificInputs().Length != 0))
            {
                foreach (property p in strategy.getSpecificInputs())
                {
                    // Each property is marshalled to JSON text and parsed back, so it nests as a
                    // real object inside the array rather than as a string.
                    satisfactionSpecificProperties.Add(JObject.Parse(JSONMarshaller.marshall(p)));
                }
            }
            if (satisfactionStrategy != null)
            {
                // Gives inputDataJson the shape {"satisfactionProperties":[...]}.
                inputDataJson["satisfactionProperties"] = satisfactionSpecificProperties;
            }

            JObject request = new JObject();
            // Both request fields hold JSON text as string values, not nested objects, e.g.
            // {"processGeneratorInstance":"{...}","specificInputData":"{\"satisfactionProperties\":[]}"};
            // the server has to parse them a second time.
            request["processGeneratorInstance"] = JSONMarshaller.marshall(strategy.getProcessGeneratorInstance());
            request["specificInputData"] = inputDataJson.ToString();
            HTTPClientUtil.setHTTPHeader(client, user);
            StringContent content = new StringContent(request.ToString(), Encoding.UTF8, "application/json");
            HttpResponseMessage response = await client.PostAsync(address + "/r-ioga/processDeduction/deduceProcess", content);
            string responseString = await response.Content.ReadAsStringAsync();
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new Exception(response.StatusCode + ": " + responseString);
            }
            reports reports = JSONMarshaller.unmarshall<reports>(responseString);
            return reports.report;
        }

        /// <summary>
        /// Builds a sampledProcess from the node's id and its property named "name", then deploys
        /// it through deployProcess.
        /// </summary>
        public async System.Threading.Tasks.Task<DeployResult> deploy(node processNode)
        {
            sampledProcess sampledProcess = new sampledProcess();
            sampledProcess.id = processNode.id;
            sampledProcess.name = PropertyUtil.findPropertyByName("name", processNode.property).value;
            return await this.deployProcess(sampledProcess);
        }

        /// <summary>
        /// Identifies the service to remove only by the Name part of serviceQName; the id is sent
        /// as null. Returns true on status 200 and throws otherwise, so it never returns false.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> undeploy(DeployResult deployResult)
        {
            sampledProcess sampledProcess = new sampledProcess();
            sampledProcess.id = null;
            sampledProcess.name = deployResult.serviceQName.Name;
            HTTPClientUtil.setHTTPHeader(client, user);
            StringContent content = new StringContent(JSONMarshaller.marshall(sampledProcess), Encoding.UTF8, "application/json");
            HttpResponseMessage response = await client.PostAsync(address + "/r-ioga/process/undeploy", content);
            string responseString = await response.Content.ReadAsStringAsync();
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new Exception(response.StatusCode + ": " + responseString);
            }
            undeployResponse undeployResult = JSONMarshaller.unmarshall<undeployResponse>(responseString);
            return true;
        }

        /// <summary>
        /// Shared by deploy and runASync. The reply is parsed and gets a deploymentDate before it
        /// is mapped to DeployResult.
        /// </summary>
        private async System.Threading.Tasks.Task<DeployResult> deployProcess(sampledProcess sampledProcess)
        {
            HTTPClientUtil.setHTTPHeader(client, user);
            StringContent content = new StringContent(JSONMarshaller.marshall(sampledProcess), Encoding.UTF8, "application/json");
            HttpResponseMessage response = await client.PostAsync(address + "/r-ioga/process/deploy", content);
            string responseString = await response.Content.ReadAsStringAsync();
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new Exception(response.StatusCode + ": " + responseString);
            }
            JObject deployResultJson = JObject.Parse(responseString);
            // The date is the local clock of this client at the moment the reply arrives, not a
            // value from the server; it overwrites any deploymentDate already in the reply.
            deployResultJson["deploymentDate"] = DateTime.Now;
            DeployResult deployResult = JSONMarshaller.unmarshall<DeployResult>(deployResultJson.ToString());
            return deployResult;
        }

        /// <summary>
        /// Returns the instanceId from the SOAP reply. callbackAddress goes into both the REST and
        /// the SOAP request.
        /// </summary>
        public async System.Threading.Tasks.Task<String> runASync(RunProcessRequest runRequest, String callbackAddress)
        {
            // CHECK TO PROVIDE AN ENDPOINT ADDRESS OR DEPLOY A NEW PROCESS SERVICE
            String endpointAddress = runRequest.endpointAddress;
            // A given endpointAddress is used as is; only a null one triggers a fresh deployment,
            // whose endpointAddress becomes the SOAP target.
            if (endpointAddress == null)
            {
                endpointAddress = (await this.deployProcess(runRequest.sampledProcess)).endpointAddress;
            }

            // syncRequest is nested in asyncRequest by reference, so the input elements added to
            // it further down also appear in the SOAP body.
            runSync syncRequest = new runSync();
            syncRequest.executionType = ExecType.SYNCHRONOUS;
            syncRequest.collaborationName = user.getUsecaseContext().getCollaborationName();
            syncRequest.knowledgeSpaceName = user.getUsecaseContext().getKnowledgeSpaceName();
            runASync asyncRequest = new runASync();
            asyncRequest.runSync = syncRequest;
            asyncRequest.collaborationName = user.getUsecaseContext().getCollaborationName();
            asyncRequest.knowledgeSpaceName = user.getUsecaseContext().getKnowledgeSpaceName();
            asyncRequest.callbackAddress = callbackAddress;
            HTTPClientUtil.setHTTPHeader(client, user);
            StringContent content = new StringContent(JSONMarshaller.marshall(asyncRequest), Encoding.UTF8, "application/json");
            await client.PostAsync(address + "/r-ioga/process/runASync", content);

            // Every property of every input is added to syncRequest.inputData. This runs after the
            // REST post above, so that post never carries input data.
            if (runRequest.sampledProcess.inputData != null)
            {
                // runRequest.sampledProcess must be non-null even when an endpoint is given. Each
                // input's data and each data's property must be non-null, or the loops throw.
                foreach (sampledProcessInputData input in runRequest.sampledProcess.inputData)
                {
                    foreach (sampledProcessInputDataData data in input.data)
                    {
                        foreach (property2 inputProperty in data.property)
                        {
                            string name = inputProperty.property.name;
                            string value = inputProperty.property.value;
                            XmlDocument doc = new XmlDocument();
                            doc.PreserveWhitespace = true;
                            // Each property becomes one element named after the property, with its
                            // value as text. Two inputs with two properties each give four
                            // elements in Any, in loop order.
                            XmlElement element = doc.CreateElement(name, "http://www.ixvitor.evremex.fr/DefaultProcess/");
                            element.InnerText = value;
                            doc.AppendChild(element);
                            // inputData is created on the first property only, so with no
                            // properties it stays null.
                            syncRequest.inputData = syncRequest.inputData ?? new runSyncInputData();
                            // Append builds a new sequence, and ToArray stores it back on each
                            // pass.
                            syncRequest.inputData.Any = (syncRequest.inputData.Any ?? new XmlElement[0]).Append(doc.DocumentElement).ToArray();
                        }
                    }
                }
            }

            // Describes the calling user for the currentUser header: its node id plus the current
            // collaboration and knowledge space names as properties.
            node node = new node();
            node.id = user.getNodeId();
            node.property = new property[] { new property() { name = "currentCollaborationName", value = user.getUsecaseContext().getCollaborationName() },
                                             new property() { name = "currentKnowledgeSpaceName", value = user.getUsecaseContext().getKnowledgeSpaceName() } }; 
            Uri baseAddressUri = new Uri(address);
            var customheader = new Dictionary<XmlQualifiedName, string>()
            {
                { new XmlQualifiedName("websocketCommandSOAPEndpoint", "http://fr.ixvitor.evremex/"), "http://" + baseAddressUri.Host + ":" + websocket_command_service_port + "/websocketCommandService" },
                { new XmlQualifiedName("currentUser", "http://fr.ixvitor.evremex/"), "{ \"user\": " + JSONMarshaller.marshall(node) +"}" },
                { new XmlQualifiedName("withoutThread", "http://fr.ixvitor.evremex/"), "false" },
                { new XmlQualifiedName("activateMonitoring", "http://fr.ixvitor.evremex/"), "true" },
                { new XmlQualifiedName("onlyCurrentUser", "http://fr.ixvitor.evremex/"), runRequest.requestHeaderContext.onlyCurrentUser.ToString() }
            };
            // The whole asyncRequest is sent as XML to endpointAddress with the custom SOAP
            // headers, not to the REST base address.
            XmlElement response = await SOAPSender.send(XMLMarshaller.marshall(asyncRequest), endpointAddress, "http://www.ixvitor.evremex.fr/DefaultProcess/runASync", customheader);
            return XMLMarshaller.unmarshall<runASyncResponse>(response.OuterXml).instanceId;
        }

        public async System.Threading.Tasks.Task<Boolean> supervise(String processInstanceId)
        {
            // The body is a JSON array holding the one id, e.g. ["abc"].
            JArray inputDataJson = JArray.FromObject(new string[] { processInstanceId });
            HTTPClientUtil.setHTTPHeader(client, user);
            StringContent content = new StringContent(inputDataJson.ToString(), Encoding.UTF8, "application/json");
            HttpResponseMessage response = await client.PostAsync(address + "/r-ioga/process/supervise", content);
            string responseString = await response.Content.ReadAsStringAsync();
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new Exception(response.StatusCode + ": " + responseString);
            }
            cloneASyncModelFromStatusResponse superviseResponse = JSONMarshaller.unmarshall<cloneASyncModelFromStatusResponse>(responseString);
            return true;
        }

        /// <summary>
        /// Registers callbackAddress for the exchanges of one instance. The body is
        /// {"processInstanceId":...,"callbackAddress":...}; the route ends with a slash.
        /// </summary>
        public async System.Threading.Tasks.Task<Boolean> subscribeExchangesByInstance(String processInstanceId, String callbackAddress)
        {
            HTTPClientUtil.setHTTPHeader(client, user);
            var request = new JObject();
            request.Add("processInstanceId", processInstanceId);
            request.Add("callbackAddress", callbackAddress);
            StringContent content = new StringContent(request.ToString(), Encoding.UTF8, "application/json");
            HttpResponseMessage response = await client.PostAsync(address + "/r-ioga/process/subscribeExchangesByInstance/", content);
            string responseString = await response.Content.ReadAsStringAsync();
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new Exception(response.StatusCode + ": " + responseString);
            }
            subscribeOnExchangesOfInstanceResponse subscribeOnExchangesOfInstanceResponse = JSONMarshaller.unmarshall<subscribeOnExchangesOfInstanceResponse>(responseString);
            return true;
        }

        /// <summary>
        /// The id is part of the GET path, not the body. The exchange array comes from the reply's
        /// exchange field.
        /// </summary>
        public async System.Threading.Tasks.Task<exchange[]> exchangesByInstance(String processInstanceId)
        {
            HTTPClientUtil.setHTTPHeader(client, user);
            HttpResponseMessage response = await client.GetAsync(address + "/r-ioga/process/exchangesByInstance/" + processInstanceId);
            string responseString = await response.Content.ReadAsStringAsync();
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new Exception(response.StatusCode + ": " + responseString);
            }
            getExchangesResponse exchangesByInstance = JSONMarshaller.unmarshall<getExchangesResponse>(responseString);
            return exchangesByInstance.exchange;
        }

        /// <summary>
        /// Like resume, delete and cancel, it puts the id in the path, returns true on status 200
        /// and throws otherwise.
        /// </summary>
        public async System.Threading.Tasks.Task<Boolean> pause(String processInstanceId)
        {
            HTTPClientUtil.setHTTPHeader(client, user);
            HttpResponseMessage response = await client.GetAsync(address + "/r-ioga/process/pauseOrchestration/" + processInstanceId);
            string responseString = await response.Content.ReadAsStringAsync();
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new Exception(response.StatusCode + ": " + responseString);
            }
            pauseResponse pauseResponse = JSONMarshaller.unmarshall<pauseResponse>(responseString);
            return true;
        }

        public async System.Threading.Tasks.Task<Boolean> resume(String processInstanceId)
        {
            HTTPClientUtil.setHTTPHeader(client, user);
            HttpResponseMessage response = await client.GetAsync(address + "/r-ioga/process/resumeOrchestration/" + processInstanceId);
            string responseString = await response.Content.ReadAsStringAsync();
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new Exception(response.StatusCode + ": " + responseString);
            }
            resumeResponse resumeResponse = JSONMarshaller.unmarshall<resumeResponse>(responseString);
            return true;
        }

        /// <summary>
        /// The only call here sent with HTTP DELETE; the others use GET or POST.
        /// </summary>
        public async System.Threading.Tasks.Task<Boolean> delete(String processInstanceId)
        {
            HTTPClientUtil.setHTTPHeader(client, user);
            HttpResponseMessage response = await client.DeleteAsync(address + "/r-ioga/process/deleteOrchestration/" + processInstanceId);
            string responseString = await response.Content.ReadAsStringAsync();
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new Exception(response.StatusCode + ": " + responseString);
            }
            deleteResponse deleteResponse = JSONMarshaller.unmarshall<deleteResponse>(responseString);
            return true;
        }

        /// <summary>
        /// Differs from pause only in route; both are GET requests with the id in the path.
        /// </summary>
        public async System.Threading.Tasks.Task<Boolean> cancel(String processInstanceId)
        {
            HTTPClientUtil.setHTTPHeader(client, user);
            HttpResponseMessage response = await client.GetAsync(address + "/r-ioga/process/cancelOrchestration/" + processInstanceId);
            string responseString = await response.Content.ReadAsStringAsync();
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new Exception(response.StatusCode + ": " + responseString);
            }
            cancelResponse cancelResponse = JSONMarshaller.unmarshall<cancelResponse>(responseString);
            return true;
        }
    }
}
