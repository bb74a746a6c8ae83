/*
 * Receives SOAP notifications over HTTP on a background thread and passes each one to one of six
 * abstract handlers, for adding, updating or removing nodes and edges. The handler is chosen by
 * the local name of the first notification message's payload. The constructor fixes the port and
 * service name and builds the callback address from the local IP. start registers a wildcard-host
 * prefix on the same port and path, starts the listener and spawns run. stop clears isStarted
 * before stopping the listener, so the receive loop can tell a shutdown from a real failure. Each
 * handled request is answered with an empty SOAP envelope.
 */
using System.IO;
using System.Net;
using System.Text;
using System;
using System.Xml;
using fr_ixvitor_gind_model;
using System.Threading;
using gind_csharp_utils;

namespace brivonor
{
    public abstract class ModelListener
    {

        private String serviceName;
        private bool isStarted = false;
        private int port = -1;
        /// <summary>
        /// There is one listener per instance. start refuses to run while it is already listening,
        /// and it clears the prefix list first so that only the current uri stays registered.
        /// </summary>
        private HttpListener listener = new HttpListener();
        public ModelListener(int port, String serviceName)
        {
            if (!HttpListener.IsSupported)
            {
                throw new Exception(
                "Windows XP SP2 or Server 2003 is required to use the HttpListener class.");
            }
            this.port = port;
            this.serviceName = serviceName;
            this.callbackAddress = "http://" + IPUtil.GetLocalIPAddress() + ":" + port + "/" + this.serviceName + "/";
        }
        /// <summary>
        /// The property is public and settable, so a caller can replace the address computed in the
        /// constructor. start neither reads nor rebuilds it.
        /// </summary>
        public String callbackAddress { get; set; }


        public Boolean isReady()
        {
            // Returns true from a successful start until stop is called.
            return this.isStarted;
        }

        public void start()
        {
            if (listener.IsListening)
            {
                throw new InvalidOperationException("Server is currently running.");
            }
            listener.Prefixes.Clear();
            // HttpListener requires prefixes to end with '/'. The '*' host makes the listener
            // accept requests whatever Host header they carry.
            String uri = "http://*:" + port + "/" + serviceName + "/";
            listener.Prefixes.Clear();
            listener.Prefixes.Add(uri);

            try
            {
                listener.Start();
            }
            catch (HttpListenerException e)
            {
                // Error code 5 is rethrown wrapped in a message explaining how to run elevated or
                // reserve the prefix with netsh. Any other code is rethrown unchanged.
                if (e.ErrorCode == 5)
                {
                    throw new Exception("Impossible to create listener with address: '" + uri
                    + "'\nTry to run application in administrative mode or"
                    + " set this command in shell (Change ${userName} "
                    + "by your windows account name): netsh http add urlacl" + " url=" + uri + " user=${userName} \n", e);
                }
                else
                {
                    throw e;
                }
            }
            // The flag is set only after Start succeeds, so a failed start leaves isReady false
            // and starts no receive thread.
            this.isStarted = true;
            Console.WriteLine("Listening...");
            // The loop runs on its own thread so start returns at once. A new Thread is a
            // foreground thread by default, so it keeps the process alive until stop ends the
            // loop.
            Thread thread = new Thread(run);
            thread.Start();
        }
        public void run()
        {
            // The flag is checked once per request. After stop, the blocked GetContext throws, and
            // the loop exits at the next check.
            while (isStarted)
            {
                HttpListenerContext ctx = null;
                try
                {
                    // Blocks until a connection is recieved
                    ctx = listener.GetContext();

                    // read the request body
                    String received;
                    using (System.IO.Stream requestStream = ctx.Request.InputStream)
                    using (System.IO.StreamReader sr =
                    new System.IO.StreamReader(requestStream, Encoding.UTF8))

                        received = sr.ReadToEnd();
                    // Strips the SOAP envelope, unmarshals the body as a Notify and keeps only the
                    // first NotificationMessage's payload element. A Notify with no messages
                    // throws here, and the request gets a 500 response.
                    XmlElement body = XMLMarshaller.unmarshall<fr_ixvitor_gind_model.Notify>((SOAPSender.ParseSoapMsgAndGetBody(received).OuterXml)).NotificationMessage[0].Message;

                    // Dispatch compares the element's local name only, ignoring its namespace. A
                    // name that matches none of the six cases calls no handler but still gets the
                    // empty success envelope.
                    if (body.LocalName.Equals("addNodeEvent"))
                    {
                        addNodeEvent realResponse = XMLMarshaller.unmarshall<addNodeEvent>(body.OuterXml);
                        this.onAddNodeEvent(realResponse);
                    }
                    else if (body.LocalName.Equals("updateNodeEvent"))
                    {
                        updateNodeEvent realResponse = XMLMarshaller.unmarshall<updateNodeEvent>(body.OuterXml);
                        this.onUpdateNodeEvent(realResponse);
                    }
                    else if (body.LocalName.Equals("removeNodeEvent"))
                    {
                        removeNodeEvent realResponse = XMLMarshaller.unmarshall<removeNodeEvent>(body.OuterXml);
                        this.onRemoveNodeEvent(realResponse);
                    }
                    else if (body.LocalName.Equals("addEdgeEvent"))
                    {
                        addEdgeEvent realResponse = XMLMarshaller.unmarshall<addEdgeEvent>(body.OuterXml);
                        this.onAddEdgeEvent(realResponse);
                    }
                    else if (body.LocalName.Equals("updateEdgeEvent"))
                    {
                        updateEdgeEvent realResponse = XMLMarshaller.unmarshall<updateEdgeEvent>(body.OuterXml);
                        this.onUpdateEdgeEvent(realResponse);
                    }
                    else if (body.LocalName.Equals("removeEdgeEvent"))
                    {
                        removeEdgeEvent realResponse = XMLMarshaller.unmarshall<removeEdgeEvent>(body.OuterXml);
                        this.onRemoveEdgeEvent(realResponse);
                    }

                    HttpListenerResponse response = ctx.Response;
                    string responseString = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\">" +
                    "<soapenv:Header /><soapenv:Body /></soapenv:Envelope >";
                    var buffer = System.Text.Encoding.UTF8.GetBytes(responseString);
                    response.ContentLength64 = buffer.Length;
                    response.ContentType = "text/xml;charset=utf-8";
                    System.IO.Stream output = response.OutputStream;
                    output.Write(buffer, 0, buffer.Length);
                    output.Close();
                }
                catch (HttpListenerException e)
                {
                    // Sending 'Stop()' on the listener will thrown an exception on this thread blocked by
                    // 'listener.GetContext()'. We decide if the exception is an error or not with a boolean
                    if (isStarted == true)
                    {
                        // A listener error raised while still started is rethrown out of run,
                        // ending the loop. One caused by stop is swallowed, and the now-false
                        // while condition ends the loop quietly.
                        throw e;
                    }
                }
                catch (Exception e)
                {
                    // A request that can't be read or handled is answered with an error; the
                    // listener goes on with the next one.
                    Console.WriteLine(e.Message);
                    // ctx is null when the failure came before or inside GetContext, so there is
                    // no response to close.
                    if (ctx != null)
                    {
                        ctx.Response.StatusCode = 500;
                        ctx.Response.Close();
                    }
                }
            }
        }

        public void stop()
        {
            // The flag must be cleared before Stop, so the exception thrown into the blocked
            // GetContext is treated as shutdown.
            this.isStarted = false;
            listener.Stop();
        }

        /// <summary>
        /// Handlers run on the receive thread, one request at a time. The HTTP reply is written
        /// only after the handler returns, and an exception from a handler becomes a 500 response.
        /// </summary>
        public abstract void onAddNodeEvent(addNodeEvent response);
        public abstract void onUpdateNodeEvent(updateNodeEvent response);
        public abstract void onRemoveNodeEvent(removeNodeEvent response);
        public abstract void onAddEdgeEvent(addEdgeEvent response);
        public abstract void onUpdateEdgeEvent(updateEdgeEvent response);
        public abstract void onRemoveEdgeEvent(removeEdgeEvent response);
    }
}
