/*
 * Receives monitoring notifications over HTTP as SOAP messages and passes each decoded
 * process-instance progression event to a subclass. The constructor fixes the port, the service
 * path and the callback address that senders are given. start binds an HttpListener to that port
 * and path on every host name and runs the receive loop on a new thread. The loop and stop share
 * the isStarted flag: stop clears it before stopping the listener, so the exception that unblocks
 * the waiting loop ends it quietly instead of being rethrown.
 */
using fr_ixvitor_gind_model;
using gind_csharp_utils;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace brivonor
{
    /// <summary>
    /// Subclasses implement the handler. It runs on the listener thread, one request at a time, and
    /// the SOAP reply is sent only after it returns.
    /// </summary>
    public abstract class MonitoringExchangeListener
    {
        public string callbackAddress { get; set; }
        private int port = -1;
        private HttpListener listener = new HttpListener();
        private string serviceName;
        private bool isStarted = false;

        public abstract void onReceiveMonitoringProcessInstanceProgressionEvent(monitoringProcessInstanceProgressionEvent mpipe);


        public MonitoringExchangeListener(int port, string serviceName)
        {

            if (!HttpListener.IsSupported)
            {
                throw new Exception("Windows XP SP2 or Server 2003 is required to use the HttpListener class.");
            }
            this.port = port;
            this.serviceName = serviceName;
            this.callbackAddress = "http://" + IPUtil.GetLocalIPAddress() + ":" + port + "/" + this.serviceName + "/";

        }

        public bool isReady()
        {
            return isStarted;
        }

        public void start()
        {
            if (listener.IsListening) { throw new InvalidOperationException("Server is currently running."); }
            listener.Prefixes.Clear();
            // HttpListener prefixes must end with a slash, and * matches any host name in the
            // request.
            String serviceAddress = "http://*:" + port + "/" + serviceName + "/";
            listener.Prefixes.Clear();
            listener.Prefixes.Add(serviceAddress);
            try
            {
                listener.Start();
            }
            catch (HttpListenerException hle)
            {
                // Error code 5 is the Windows access-denied code, raised when the process may not
                // reserve the URL; the exception thrown instead carries the netsh command that
                // grants it.
                if (hle.ErrorCode == 5)
                {
                    throw new Exception("Impossible to create listener with address: '" + serviceAddress + "'\n" +
                        "Try to run application in administrative mode or set this command in shell (Change ${userName} by your windows account name): netsh http add urlacl url=" + serviceAddress + " user=${userName} \n", hle);
                }
                throw hle;
            }

            isStarted = true;
            Console.WriteLine("Listening...");


            //Start in a thread
            Thread thread = new Thread(
                new ThreadStart(this.run));
            // The thread is a foreground thread, so it keeps the process alive until stop ends the
            // loop.
            thread.Start();

        }

        public void run()
        {
            // Note: The GetContext method blocks while waiting for a request.
            while (isStarted)
            {
                HttpListenerContext context = null;
                try
                {
                    context = listener.GetContext();
                    String data_text = null;
                    using (Stream receiveStream = context.Request.InputStream)
                    {
                        using (StreamReader readStream = new StreamReader(receiveStream, Encoding.UTF8))
                        {
                            data_text = readStream.ReadToEnd();
                        }
                    }
                    // The body is unwrapped in three steps: the SOAP body element, then a Notify
                    // whose first notification message is taken, then that message's payload as
                    // the event. A Notify with no messages fails here, and the request gets the
                    // 500 reply below.
                    monitoringProcessInstanceProgressionEvent mpipe = XMLMarshaller.unmarshall<monitoringProcessInstanceProgressionEvent>(
                        XMLMarshaller.unmarshall<Notify>(
                            SOAPSender.ParseSoapMsgAndGetBody(data_text).OuterXml
                            ).NotificationMessage[0].Message.OuterXml
                        );

                    onReceiveMonitoringProcessInstanceProgressionEvent(mpipe);

                    //Send a response
                    HttpListenerResponse response = context.Response;

                    string responseString = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"><soapenv:Header /><soapenv:Body /></soapenv:Envelope >";
                    byte[] buffer = System.Text.Encoding.UTF8.GetBytes(responseString);
                    response.ContentLength64 = buffer.Length;
                    response.ContentType = "text/xml;charset=utf-8";
                    Stream output = response.OutputStream;
                    output.Write(buffer, 0, buffer.Length);

                    // You must close the output stream.
                    output.Close();
                }
                catch (HttpListenerException ex)
                {
                    // After stop, the blocked GetContext fails with this exception; because
                    // isStarted is already false it is swallowed, and the while condition ends the
                    // loop.
                    if (isStarted)
                    {
                        throw ex;
                    }
                }
                catch (Exception e)
                {
                    // A request that can't be read or handled is answered with an error; the
                    // listener goes on with the next one.
                    Console.WriteLine(e.Message);
                    if (context != null)
                    {
                        context.Response.StatusCode = 500;
                        context.Response.Close();
                    }
                }
            }
        }

        public void stop()
        {
            isStarted = false;
            listener.Stop();
        }
    }
}
