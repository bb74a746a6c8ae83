using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace gind_csharp_utils
{
    public class JSONMarshaller
    {
        /// <summary>
        /// Leaving nulls out means a missing member and a null member look the same on the wire.
        /// </summary>
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings()
        {
            NullValueHandling = NullValueHandling.Ignore,
            Converters = { new StringEnumConverter(), new QNameConverter() }
        };

        public static string marshall<T>(T obj)
        {
            return JsonConvert.SerializeObject(obj, settings);
        }

        public static T unmarshall<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, settings);
        }

        // A qualified name travels as "{namespace}name", as QNameUtil writes it.
        private class QNameConverter : JsonConverter<XmlQualifiedName>
        {
            public override void WriteJson(JsonWriter writer, XmlQualifiedName value, JsonSerializer serializer)
            {
                writer.WriteValue(QNameUtil.toString(value));
            }

            public override XmlQualifiedName ReadJson(JsonReader reader, Type objectType, XmlQualifiedName existingValue, bool hasExistingValue, JsonSerializer serializer)
            {
                // A JSON null yields a null name without calling parse.
                return reader.Value == null ? null : QNameUtil.parse((string)reader.Value);
            }
        }
    }

    public class XMLMarshaller
    {
        public static string marshall<T>(T obj)
        {
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            // An empty prefix mapping stops XmlSerializer from adding its xsi and xsd declarations
            // to the root element.
            ns.Add("", "");
            // With no XML declaration, the result can be placed inside another document.
            using (StringWriter writer = new StringWriter())
            using (XmlWriter xml = XmlWriter.Create(writer, new XmlWriterSettings() { OmitXmlDeclaration = true }))
            {
                new XmlSerializer(typeof(T)).Serialize(xml, obj, ns);
                // Buffered output must reach the StringWriter before it is read.
                xml.Flush();
                return writer.ToString();
            }
        }

        public static T unmarshall<T>(string xml)
        {
            using (StringReader reader = new StringReader(xml))
            {
                // Throws InvalidOperationException when the XML does not match T.
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }
}
