/*
 * Checks the driver's marshalling and configuration rules without a server. A sample node goes
 * through JSON and XML and is compared field by field. A Notify wrapping an addNodeEvent is put
 * into a SOAP envelope with a header and taken back out. RestDriver is built from a temporary
 * properties file that first lacks one key and is then complete.
 */
using System;
using System.IO;
using System.Xml;
using fr_ixvitor_gind_model;
using gind_csharp_driver_rest;
using gind_csharp_utils;
using Xunit;

public class DriverRulesTests
{
    /// <summary>
    /// Fills each kind of field the marshallers must carry: a qualified type name, an enum array, a
    /// named property and a circle geolocation with decimal coordinates.
    /// </summary>
    private static node sampleNode()
    {
        return new node()
        {
            id = "n1",
            type = new XmlQualifiedName("Actuality", QNameUtil.COLLAB_NS),
            status = new[] { statusType.CREATED },
            property = new[] { new property() { name = "name", value = "Flood" } },
            geolocation = new[] { new geolocation() { Item = new circle() { point = new point() { latitude = 43.2m, longitude = 2.4m }, radius = 5 } } }
        };
    }

    private static void assertSame(node n)
    {
        Assert.Equal(new XmlQualifiedName("Actuality", QNameUtil.COLLAB_NS), n.type);
        Assert.Equal(statusType.CREATED, n.status[0]);
        Assert.Equal("Flood", PropertyUtil.findPropertyByName("name", n.property).value);
        // Item is typed loosely, so dynamic reaches the circle's point; the coordinates must come
        // back as the exact decimals 43.2 and 2.4.
        dynamic pt = ((dynamic)n.geolocation[0].Item).point;
        Assert.Equal(43.2m, (decimal)pt.latitude);
        Assert.Equal(2.4m, (decimal)pt.longitude);
    }

    [Fact]
    public void NodeSurvivesJsonAndXmlRoundTrips()
    {
        string json = JSONMarshaller.marshall(sampleNode());
        // In JSON the qualified name is a single string of the form {namespace}local, and the
        // status is written by its name rather than its number.
        Assert.Contains("\"type\":\"{" + QNameUtil.COLLAB_NS + "}Actuality\"", json);
        Assert.Contains("\"CREATED\"", json);
        assertSame(JSONMarshaller.unmarshall<node>(json));
        assertSame(XMLMarshaller.unmarshall<node>(XMLMarshaller.marshall(sampleNode())));
    }

    [Fact]
    public void SoapEnvelopeCarriesHeadersAndGivesBackItsBody()
    {
        string body = XMLMarshaller.marshall(new Notify()
        {
            NotificationMessage = new[] { new NotificationMessageHolderType() { Message = toElement(XMLMarshaller.marshall(new addNodeEvent() { node = sampleNode() })) } }
        });
        // The header value holds quotes and a '<', so it reads back unchanged only if the envelope
        // escapes it.
        string soap = SOAPSender.ConstructSoapRequest(body, new System.Collections.Generic.Dictionary<XmlQualifiedName, string>() { { new XmlQualifiedName("currentUser", "urn:h"), "{ \"user\": 1 < 2 }" } });

        XmlDocument doc = new XmlDocument();
        doc.LoadXml(soap);
        Assert.Equal("{ \"user\": 1 < 2 }", doc.GetElementsByTagName("currentUser", "urn:h")[0].InnerText);
        XmlElement message = XMLMarshaller.unmarshall<Notify>(SOAPSender.ParseSoapMsgAndGetBody(soap).OuterXml).NotificationMessage[0].Message;
        Assert.Equal("addNodeEvent", message.LocalName);
        assertSame(XMLMarshaller.unmarshall<addNodeEvent>(message.OuterXml).node);
        // An envelope built from an empty body with no headers gives back null instead of an
        // element.
        Assert.Null(SOAPSender.ParseSoapMsgAndGetBody(SOAPSender.ConstructSoapRequest("", null)));
    }

    [Fact]
    public void RestDriverReadsItsConfigAndFailsOnAMissingKey()
    {
        string path = Path.GetTempFileName();
        try
        {
            File.WriteAllLines(path, new[] { "host = 127.0.0.1", "r-ioda...port = 1", "r-iose...port = 2", "r-ioxo...port = 3", "r-iota...port = 4", "governance-web-service...port = 5" });
            // Only websocket-command-service-port is missing, so construction throws with that key
            // in its message.
            Exception e = Assert.Throws<Exception>(() => new RestDriver(path, SystemUser.DEFAULT_ADMIN));
            Assert.Contains("websocket-command-service-port", e.Message);

            File.AppendAllLines(path, new[] { "websocket-command-service-port = 6" });
            new RestDriver(path, SystemUser.DEFAULT_ADMIN);
            // These addresses are statics set by the last construction, built from the host, the
            // port of the matching key and a path; the websocket port stays the raw text "6".
            Assert.Equal("http://127.0.0.1:1/r-ioda", RestDriver.RIODA_SERVER_ADDRESS);
            Assert.Equal("http://127.0.0.1:5/gov", RestDriver.GOVERNANCE_ADDRESS);
            Assert.Equal("6", RestDriver.RIODA_WEBSOCKET_COMMAND_SERVICE_PORT);
        }
        finally
        {
            File.Delete(path);
        }
    }

    /// <summary>
    /// NotificationMessage.Message holds an XmlElement, so the marshalled event is parsed and its
    /// root element is handed over.
    /// </summary>
    private static XmlElement toElement(string xml)
    {
        XmlDocument doc = new XmlDocument();
        doc.LoadXml(xml);
        return doc.DocumentElement;
    }
}
