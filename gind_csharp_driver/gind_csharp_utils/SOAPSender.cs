/*
 * Builds SOAP 1.1 envelopes as strings, posts them over HTTP and returns the first element of the
 * reply's Body. send chains the two public helpers: ConstructSoapRequest wraps the body and
 * headers, and ParseSoapMsgAndGetBody unpacks the answer.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using System.Xml;

namespace gind_csharp_utils
{
    public class SOAPSender
    {
        /// <summary>
        /// One client serves all calls and has no timeout, so send waits until the server answers
        /// or the connection fails.
        /// </summary>
        private static readonly HttpClient client = new HttpClient() { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
        public const string SOAP_NS = "http://schemas.xmlsoap.org/soap/envelope/";

        public static async Task<XmlElement> send(string body, string address, string soapAction, Dictionary<XmlQualifiedName, string> headers)
        {
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, address);
            request.Headers.Add("SOAPAction", soapAction);
            request.Content = new StringContent(ConstructSoapRequest(body, headers), Encoding.UTF8, "text/xml");
            HttpResponseMessage response = await client.SendAsync(request);
            string responseString = await response.Content.ReadAsStringAsync();
            // The body is read before the status check so that a failure message can carry the
            // server's text.
            if (!response.IsSuccessStatusCode)
            {
                throw new Exception(response.StatusCode + ": " + responseString);
            }
            return ParseSoapMsgAndGetBody(responseString);
        }

        public static string ConstructSoapRequest(string body, Dictionary<XmlQualifiedName, string> headers)
        {
            StringBuilder header = new StringBuilder();
            // A null dictionary leaves an empty Header element.
            if (headers != null)
            {
                foreach (KeyValuePair<XmlQualifiedName, string> h in headers)
                {
                    // Only header values are escaped; the body, names and namespaces go in
                    // verbatim and must already be valid XML. For example, key {urn:x}currentUser
                    // with value a<b gives <h:currentUser xmlns:h="urn:x">a&lt;b</h:currentUser>.
                    header.Append("<h:" + h.Key.Name + " xmlns:h=\"" + h.Key.Namespace + "\">" + SecurityElement.Escape(h.Value) + "</h:" + h.Key.Name + ">");
                }
            }
            return "<soapenv:Envelope xmlns:soapenv=\"" + SOAP_NS + "\"><soapenv:Header>" + header + "</soapenv:Header><soapenv:Body>" + body + "</soapenv:Body></soapenv:Envelope>";
        }

        // The first element inside the envelope's Body, or null when there is none.
        public static XmlElement ParseSoapMsgAndGetBody(string soapMessage)
        {
            if (string.IsNullOrEmpty(soapMessage))
            {
                return null;
            }
            XmlDocument doc = new XmlDocument();
            // Malformed XML throws from LoadXml. Body is matched by local name and the SOAP 1.1
            // namespace, so an envelope in another namespace yields null.
            doc.LoadXml(soapMessage);
            XmlNode body = doc.GetElementsByTagName("Body", SOAP_NS).Item(0);
            if (body == null)
            {
                return null;
            }
            // Text, whitespace and comment nodes are passed over, and only the first element
            // counts.
            foreach (XmlNode child in body.ChildNodes)
            {
                if (child is XmlElement element)
                {
                    return element;
                }
            }
            return null;
        }
    }
}
