/*
 * Static helpers over the gind model types, with no shared state. They look up properties by name,
 * turn a JSON array into property rows, filter nodes and broken edges by qualified type,
 * unmarshall nodes, edges and models from JSON, and read human tasks out of XML message bodies.
 * Qualified names are handled as strings of the form {namespace}name by QNameUtil. HumanTaskUtil
 * uses QNameUtil to recognise a task node, and PropertyUtil supplies the property lookup behind
 * its status readers.
 */
using fr_ixvitor_gind_model;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Xml;

namespace gind_csharp_utils
{
    public class PropertyUtil
    {
        /// <summary>
        /// Returns the first property whose name matches, so with duplicate names the earlier one
        /// wins. A null array or no match gives null. Matching is ordinal, or ordinal ignoring case
        /// when ignoreCase is set.
        /// </summary>
        public static property findPropertyByName(string name, property[] properties, bool ignoreCase = false)
        {
            if (properties == null)
            {
                return null;
            }
            return properties.FirstOrDefault(p => string.Equals(p.name, name, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal));
        }

        // Each object of the array becomes a row of properties, one a key.
        public static List<List<property>> convertJSONArrayToTable(JArray array)
        {
            List<List<property>> table = new List<List<property>>();
            // Elements that are not JSON objects, such as numbers or nested arrays, are skipped
            // and add no row.
            foreach (JObject row in array.OfType<JObject>())
            {
                // String values are kept as their raw text, and any other value is written as
                // compact JSON: 3 becomes "3", true becomes "true", null becomes "null" and {"a":
                // 1} becomes {"a":1}. Properties keep the object's order.
                table.Add(row.Properties().Select(p => new property() { name = p.Name, value = p.Value.Type == JTokenType.String ? (string)p.Value : p.Value.ToString(Newtonsoft.Json.Formatting.None) }).ToList());
            }
            return table;
        }
    }

    public class GenericModelUtil
    {
        public static node[] getNodesByType(XmlQualifiedName type, genericModel model)
        {
            // A null node array gives an empty result. XmlQualifiedName equality compares both the
            // local name and the namespace.
            return (model.node ?? new node[0]).Where(n => n.type == type).ToArray();
        }

        // The edges of a node whose other end lies outside the model.
        public static nodeBrokenEdge[] getBrokenEdgesByType(XmlQualifiedName type, node node)
        {
            // Entries with no edge are left out rather than throwing.
            return (node.brokenEdge ?? new nodeBrokenEdge[0]).Where(b => b.edge != null && b.edge.type == type).ToArray();
        }
    }

    public class PatchModelHelper
    {
        /// <summary>
        /// The JSON object is written back to text and parsed again by JSONMarshaller into the
        /// model type; the edge and generic model converters below do the same.
        /// </summary>
        public static node convertAndPatchNode(JObject json)
        {
            return JSONMarshaller.unmarshall<node>(json.ToString());
        }

        public static edge convertAndPatchEdge(JObject json)
        {
            return JSONMarshaller.unmarshall<edge>(json.ToString());
        }

        public static genericModel convertAndPatchGenericModel(JObject json)
        {
            return JSONMarshaller.unmarshall<genericModel>(json.ToString());
        }
    }

    public class HumanTaskUtil
    {
        /// <summary>
        /// Members differ in case and Enum.Parse is case-sensitive here, so a stored status must
        /// match a member exactly: "achieved" parses, but "Achieved" throws.
        /// </summary>
        public enum AchievedType { REALIZED, achieved, error }
        public enum AcceptanceType { ACCEPTED, accepted, rejected }

        // A human task travels in an exchange as the task's node.
        public static bool isHumanTask(XmlElement body)
        {
            // The && stops before unmarshalling when the element is not named node. The type is
            // then compared as a {namespace}name string against Task in the collaborative-model
            // namespace.
            return body.LocalName == "node" && QNameUtil.collab("Task") == QNameUtil.toString(getHumanTask(body).type);
        }

        public static node getHumanTask(XmlElement body)
        {
            return XMLMarshaller.unmarshall<node>(body.OuterXml);
        }

        public static AchievedType getAchievedStatus(node humanTask)
        {
            property p = PropertyUtil.findPropertyByName("achievedStatus", humanTask.property);
            // A missing property, or a task with no property array, yields default, which is the
            // first member REALIZED. An unrecognised value throws from Enum.Parse.
            return p == null ? default : (AchievedType)Enum.Parse(typeof(AchievedType), p.value);
        }

        public static AcceptanceType getAcceptanceStatus(node humanTask)
        {
            property p = PropertyUtil.findPropertyByName("acceptanceStatus", humanTask.property);
            // Same rule as the achieved status: a missing property gives ACCEPTED, and an unknown
            // value throws.
            return p == null ? default : (AcceptanceType)Enum.Parse(typeof(AcceptanceType), p.value);
        }
    }

    public class RegExpHelper
    {
        public static string toRegexFriendlyName(string name)
        {
            // Each UTF-16 char outside ASCII letters, digits and underscore becomes one
            // underscore, so "my-task 1" gives "my_task_1" and the length is unchanged.
            return Regex.Replace(name, "[^A-Za-z0-9_]", "_");
        }
    }

    public class QNameUtil
    {
        public const string COLLAB_NS = "http://fr.ixvitor.gind/collaborative-model";

        public static string collab(string name)
        {
            return "{" + COLLAB_NS + "}" + name;
        }

        public static string toString(XmlQualifiedName qname)
        {
            // The inverse of parse for names that have a namespace. An empty namespace yields the
            // bare local name, with no braces.
            return string.IsNullOrEmpty(qname.Namespace) ? qname.Name : "{" + qname.Namespace + "}" + qname.Name;
        }

        public static XmlQualifiedName parse(string qname)
        {
            int end = qname.IndexOf('}');
            // For "{ns}Task" the closing brace is at index 3, giving namespace "ns" and name
            // "Task". A string without a leading brace, or without any closing brace, becomes a
            // local name with an empty namespace.
            return qname.StartsWith("{") && end > 0 ? new XmlQualifiedName(qname.Substring(end + 1), qname.Substring(1, end - 1)) : new XmlQualifiedName(qname);
        }
    }

    public class Util
    {
        public static string generateUUID()
        {
            return Guid.NewGuid().ToString();
        }
    }

    public class IPUtil
    {
        public static string GetLocalIPAddress()
        {
            // Returns the first IPv4 address in the order DNS lists the host's addresses. IPv6
            // entries are passed over, and the exception is thrown only when none is IPv4.
            foreach (IPAddress ip in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    return ip.ToString();
                }
            }
            throw new Exception("No network adapters with an IPv4 address in the system!");
        }
    }
}
