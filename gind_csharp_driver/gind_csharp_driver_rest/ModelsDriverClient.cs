/*
 * Client for a model repository's REST interface. It queries nodes; pushes, pulls and reloads
 * models through a synchronize endpoint; runs queries; fetches and deletes single nodes and edges;
 * and subscribes a callback address to notifications over SOAP. Every call first resets the shared
 * HttpClient's headers from the user, sends JSON or a query string, reads the whole body, and
 * throws with the status code and body when the status is not 200. Successful JSON bodies are
 * turned into model objects through PatchModelHelper. The three synchronize calls differ only in
 * their publish and extract flags, the model they send and whether they read a model back.
 */
using obtaza;
using fr_ixvitor_gind_model;
using gind_csharp_utils;
using Newtonsoft.Json.Linq;
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;

namespace gind_csharp_driver_rest
{
    public class ModelsDriverClient : IModels
    {

        /// <summary>
        /// One client serves the instance's whole lifetime; headers are rewritten on the client
        /// itself before each request, so concurrent calls share the same header set.
        /// </summary>
        private readonly HttpClient client = new HttpClient();

        private string rioda_address;
        private string governance_address;
        private SystemUser user;

        public ModelsDriverClient(string rioda_address, string governance_address, SystemUser user)
        {
            // Only the repository address and the user are checked; governance_address may be null
            // here, but subscribeOn needs it.
            if (rioda_address == null) { throw new Exception("address cannot be null !!!"); }
            if (user == null) { throw new Exception("user cannot be null !!!"); }

            this.rioda_address = rioda_address;
            this.governance_address = governance_address;
            this.user = user;
        }

        /// <summary>
        /// Types are sent in {namespace}name form and properties as JSON objects; with no
        /// properties an empty array is sent. types must not be null, and the result keeps the
        /// order of the returned JSON array.
        /// </summary>
        public async Task<node[]> getNodesByTypesAndOrProperties(XmlQualifiedName[] types, property[] properties = null, statusType node_status = statusType.Item)
        {
            HTTPClientUtil.setHTTPHeader(client, user);

            JArray jarray = new JArray();
            //convert list of properties to json   
            if (properties != null && properties.Length > 0)
            {
                foreach (property p in properties)
                {
                    // Each property is serialized and parsed back so that it joins the array as an
                    // object, not as an escaped string.
                    JObject ob = JObject.Parse(JSONMarshaller.marshall<property>(p));
                    jarray.Add(ob);
                }
            }

            String[] typesStringArray = new String[types.Length];
            int i = 0;
            foreach (XmlQualifiedName type in types)
            {
                if (type.Namespace != null)
                {
                    // For example, namespace ns and name Task give {ns}Task.
                    typesStringArray[i] = "{" + type.Namespace + "}" + type.Name;
                }
                else
                {
                    typesStringArray[i] = type.Name;
                }
                i++;
            }

            // With the default status the body reads
            // {"types":[...],"properties":[...],"status":"Item"}.
            JObject getNodesByTypesAndOrPropertiesObject = new JObject(new JProperty("types", typesStringArray),
                                                                        new JProperty("properties", jarray),
                                                                        new JProperty("status", node_status.ToString()));

            StringContent content = new StringContent(getNodesByTypesAndOrPropertiesObject.ToString(), Encoding.UTF8, "application/json");
            HttpResponseMessage response = await client.PostAsync(rioda_address + "/generic-application/core/nodes/findNodesByTypesAndOrProperties", content);

            String resultContent = await response.Content.ReadAsStringAsync();
            // The body is read before the status check so that the error message can include the
            // server's text.
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new Exception(response.StatusCode.ToString() + ": " + resultContent);
            }

            // The reply must be a JSON array whose elements are objects, as the cast below
            // requires.
            JArray jsonNodeList = JArray.Parse(resultContent);
            node[] nodes = new node[jsonNodeList.Count];
            int j = 0;
            foreach (JToken jNode in jsonNodeList)
            {
                node node = PatchModelHelper.convertAndPatchNode((JObject)jNode);
                nodes[j] = node;
                j++;
            }
            return nodes;
        }

        /// <summary>
        /// Publishes the model without extracting anything back; the reply body is used only in the
        /// error message.
        /// </summary>
        public async Task push(genericModel model)
        {
            synchronizeRequest syncRequest = new synchronizeRequest();
            syncRequest.extractionStatus = statusType.Item;
            syncRequest.publish = true;
            syncRequest.extract = false;
            // The target domain is the user's effective domain at call time.
            syncRequest.domain = user.getUsecaseContext().getEffectiveDomain().name;
            syncRequest.effectivePackage = null;
            //optionalParameters
            syncRequest.optionalParameters = new optionalParameters()
            {
                publication = new optionalParametersPublication()
                {
                    mode = ConnexionModeType.SAME_PROCESS,
                    publishOptions = new publishOptions()
                    {
                        desactivateNotification = false,
                        desactivatePreAndPostTreament = false
                    }

                }
            };
            syncRequest.label = new String[] { "instance" };
            //Wrap model into key genericModel.
            syncRequest.jsonModel = "{ \"genericModel\": " + JSONMarshaller.marshall<genericModel>(model) + " }";

            HTTPClientUtil.setHTTPHeader(client, user);
            // Unlike in pushpull, the model JSON is wrapped under a genericModel key: a model
            // serialized as {...} is sent as { "genericModel": {...} }, as text inside the
            // serialized request.
            StringContent content = new StringContent(JSONMarshaller.marshall<synchronizeRequest>(syncRequest), Encoding.UTF8, "application/json");
            HttpResponseMessage response = await client.PostAsync(rioda_address + "/generic-application/models/synchronize", content);

            String resultContent = await response.Content.ReadAsStringAsync();
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new Exception(response.StatusCode.ToString() + ": " + resultContent);
            }

        }

        /// <summary>
        /// Publishes the model and extracts the result in one synchronize call, optionally limited
        /// to packageQName. The model is sent unwrapped and no optional parameters are set. Returns
        /// null when the reply body is empty.
        /// </summary>
        public async Task<genericModel> pushpull(genericModel model, XmlQualifiedName packageQName = null)
        {
            synchronizeRequest syncRequest = new synchronizeRequest();
            syncRequest.extractionStatus = statusType.Item;
            syncRequest.publish = true;
            syncRequest.extract = true;
            syncRequest.domain = user.getUsecaseContext().getEffectiveDomain().name;
            syncRequest.effectivePackage = packageQName;
            syncRequest.optionalParameters = null;
            syncRequest.label = new String[] { "instance" };
            syncRequest.jsonModel = JSONMarshaller.marshall<genericModel>(model);

            HTTPClientUtil.setHTTPHeader(client, user);
            StringContent content = new StringContent(JSONMarshaller.marshall<synchronizeRequest>(syncRequest), Encoding.UTF8, "application/json");
            HttpResponseMessage response = await client.PostAsync(rioda_address + "/generic-application/models/synchronize", content);

            String resultContent = await response.Content.ReadAsStringAsync();
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new Exception(response.StatusCode.ToString() + ": " + resultContent);
            }

            //Return the new model
            genericModel result = null;
            if (resultContent.Length > 0)
            {
                JObject resultObject = JObject.Parse(resultContent);
                // The sync response is looked up under syncResponse and, if that is absent, under
                // Item; the model is then read from extractSyncModelResponse.genericModel.
                JObject syncResponse = (JObject)resultObject.GetValue("syncResponse");
                if (syncResponse == null)
                {
                    syncResponse = (JObject)resultObject.GetValue("Item");
                }
                result = PatchModelHelper.convertAndPatchGenericModel((JObject)((JObject)syncResponse.GetValue("extractSyncModelResponse")).GetValue("genericModel"));
            }
            Console.Write(result);
            return result;
        }

        /// <summary>
        /// Extract-only synchronize: nothing is published and no model is sent. Unlike pushpull, an
        /// empty reply body is not handled here, because it goes straight to JObject.Parse.
        /// </summary>
        public async Task<genericModel> reload(XmlQualifiedName packageQName = null)
        {
            synchronizeRequest syncRequest = new synchronizeRequest();
            syncRequest.extractionStatus = statusType.Item;
            syncRequest.publish = false;
            syncRequest.extract = true;
            syncRequest.domain = user.getUsecaseContext().getEffectiveDomain().name;
            syncRequest.effectivePackage = packageQName;
            syncRequest.optionalParameters = null;
            syncRequest.label = new String[] { "instance" };

            HTTPClientUtil.setHTTPHeader(client, user);
            StringContent content = new StringContent(JSONMarshaller.marshall<synchronizeRequest>(syncRequest), Encoding.UTF8, "application/json");
            HttpResponseMessage response = await client.PostAsync(rioda_address + "/generic-application/models/synchronize", content);

            String resultContent = await response.Content.ReadAsStringAsync();
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new Exception(response.StatusCode.ToString() + ": " + resultContent);
            }

            //Return the new model 
            JObject resultObject = JObject.Parse(resultContent);
            JObject syncResponse = (JObject)resultObject.GetValue("syncResponse");
            if (syncResponse == null)
            {
                syncResponse = (JObject)resultObject.GetValue("Item");
            }
            genericModel result = PatchModelHelper.convertAndPatchGenericModel((JObject)(((JObject)syncResponse.GetValue("extractSyncModelResponse")).GetValue("genericModel")));
            Console.Write(result);
            return result;
        }

        /// <summary>
        /// The query text is percent-escaped into the URL, and the whole reply object is read as
        /// the model, without the syncResponse wrapper that synchronize uses.
        /// </summary>
        public async Task<genericModel> query(string cypherQuery)
        {
            HTTPClientUtil.setHTTPHeader(client, user);
            HttpResponseMessage response = await client.GetAsync(rioda_address + "/generic-application/models/query?query=" + Uri.EscapeDataString(cypherQuery));

            String resultContent = await response.Content.ReadAsStringAsync();
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new Exception(response.StatusCode.ToString() + ": " + resultContent);
            }
            JObject resultJson = JObject.Parse(resultContent);
            genericModel result = PatchModelHelper.convertAndPatchGenericModel(resultJson);
            //Return the new model 
            Console.Write(result);
            return result;
        }

        /// <summary>
        /// Subscribes callbackAddress to one topic and returns the subscription reference from the
        /// reply. It returns null when neither the typed reply nor the fallback search finds one.
        /// </summary>
        public async Task<string> subscribeOn(XmlQualifiedName topic, string callbackAddress)
        {
            validTopic(topic);
            // Every /gov in the governance address is replaced, so an address ending in /gov ends
            // in /GovCoreSubscriber instead.
            String governanceAdd = governance_address.Replace("/gov", "/GovCoreSubscriber");

            HTTPClientUtil.setHTTPHeader(client, user);

            String TOPICEXPRESSION_DIALECT = "http://www.w3.org/TR/1999/REC-xpath-19991116";
            XmlDocument topicDoc = new XmlDocument();
            // The topic is an XPath-dialect expression whose only content is the text
            // {namespace}name.
            TopicExpressionType topicExpressionType = new TopicExpressionType()
            {
                Dialect = TOPICEXPRESSION_DIALECT,
                Any = new XmlNode[] { topicDoc.CreateTextNode("{" + topic.Namespace + "}" + topic.Name) }
            };
            string dataProductXmlString = XMLMarshaller.marshall<TopicExpressionType>(topicExpressionType);
            XmlDocument topicDocumentType = new XmlDocument();
            // Reparsing the marshalled expression yields an XmlElement, which is what the filter's
            // Any array holds.
            topicDocumentType.LoadXml(dataProductXmlString);

            Subscribe s = new Subscribe()
            {
                ConsumerReference = new EndpointReferenceType()
                {
                    Address = new AttributedURIType()
                    {
                        Value = callbackAddress
                    }
                },
                Filter = new FilterType()
                {
                    Any = new XmlElement[] { topicDocumentType.DocumentElement }
                }
            };

            // Each occurrence of callbackAddress in the marshalled request is wrapped in a value
            // element of the WS-Addressing namespace before the request is sent with the Subscribe
            // SOAP action.
            XmlElement response = await SOAPSender.send(XMLMarshaller.marshall<Subscribe>(s).Replace(callbackAddress, "<ns40:value xmlns:ns40=\"http://www.w3.org/2005/08/addressing\">" + callbackAddress + "</ns40:value>"), governanceAdd, "http://www.ixvitor.gind.fr/wsn/service/WsnProducer/Subscribe", null);
            String subscribeReference = XMLMarshaller.unmarshall<SubscribeResponse>(response.OuterXml).SubscriptionReference.Address.Value;
            if (subscribeReference == null)
            {
                //Take the reference that starts with the callback address
                string responseXml = response.OuterXml;
                // Matches the callback address followed by any run of characters up to the next
                // '<'. With callback A and reply text A42<, the reference becomes A42 once the '<'
                // is removed.
                Regex referenceRegex = new Regex(Regex.Escape(callbackAddress) + "([^<]*)<");
                Match referenceMatch = referenceRegex.Match(responseXml);
                if (referenceMatch.Success)
                {
                    subscribeReference = referenceMatch.Value.Replace("<", "");
                }
            }
            return subscribeReference;
        }

        /// <summary>
        /// Accepts only allNodeAndEventTopic in the EventType namespace; XmlQualifiedName equality
        /// compares both name and namespace, so any other pair throws.
        /// </summary>
        private void validTopic(XmlQualifiedName topic)
        {
            if (topic != new XmlQualifiedName("allNodeAndEventTopic", "http://www.ixvitor.gind.fr/EventType"))
            {
                throw new Exception("Topic not take into a charge for the moment !!!");
            }
        }


        /// <summary>
        /// The node is read from the node key of the reply, unlike getEdgeById, which reads the
        /// whole reply as the edge.
        /// </summary>
        public async Task<node> getNodeById(string id)
        {
            HTTPClientUtil.setHTTPHeader(client, user);

            getNode mg = new getNode() { id = id };
            StringContent content = new StringContent(JSONMarshaller.marshall<getNode>(mg), Encoding.UTF8, "application/json");
            HttpResponseMessage response = await client.PostAsync(rioda_address + "/generic-application/core/nodes/getNode", content);
            //Receiving result
            String resultContent = await response.Content.ReadAsStringAsync();
            //Verify status code
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new Exception(response.StatusCode.ToString() + ": " + resultContent);
            }
            JObject resultObject = JObject.Parse(resultContent);

            node node = PatchModelHelper.convertAndPatchNode((JObject)resultObject.GetValue("node"));
            Console.Write(node);
            return node;
        }

        public async Task<edge> getEdgeById(string id)
        {
            HTTPClientUtil.setHTTPHeader(client, user);

            getEdge mg = new getEdge() { id = id };
            StringContent content = new StringContent(JSONMarshaller.marshall<getEdge>(mg), Encoding.UTF8, "application/json");
            HttpResponseMessage response = await client.PostAsync(rioda_address + "/generic-application/core/edges/getEdge", content);
            //Receiving result
            String resultContent = await response.Content.ReadAsStringAsync();
            //Verify status code
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new Exception(response.StatusCode.ToString() + ": " + resultContent);
            }
            JObject resultObject = JObject.Parse(resultContent);

            edge edge = PatchModelHelper.convertAndPatchEdge(resultObject);
            Console.Write(edge);
            return edge;
        }

        /// <summary>
        /// The id is appended to the path as given, without escaping, and the reply body is read as
        /// the removed node.
        /// </summary>
        public async Task<node> removeNodeById(string id)
        {
            HTTPClientUtil.setHTTPHeader(client, user);

            HttpResponseMessage response = await client.DeleteAsync(rioda_address + "/generic-application/core/nodes/" + id);
            //Receiving result
            string resultContent = await response.Content.ReadAsStringAsync();
            //Verify status code
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new Exception(response.StatusCode.ToString() + ": " + resultContent);
            }
            JObject resultObject = JObject.Parse(resultContent);
            node node = PatchModelHelper.convertAndPatchNode(resultObject);
            Console.Write(node);
            return node;
        }


        /// <summary>
        /// Same shape as removeNodeById, on the edges path.
        /// </summary>
        public async Task<edge> removeEdgeById(string id)
        {
            HTTPClientUtil.setHTTPHeader(client, user);

            HttpResponseMessage response = await client.DeleteAsync(rioda_address + "/generic-application/core/edges/" + id);
            //Receiving result
            string resultContent = await response.Content.ReadAsStringAsync();
            //Verify status code
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new Exception(response.StatusCode.ToString() + ": " + resultContent);
            }
            JObject resultObject = JObject.Parse(resultContent);
            edge edge = PatchModelHelper.convertAndPatchEdge(resultObject);
            Console.Write(edge);
            return edge;
        }
    }
}
