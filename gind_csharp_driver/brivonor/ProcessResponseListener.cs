/*
 * Receives asynchronous process responses as SOAP over HTTP on a background thread and hands each
 * one to the abstract onReceiveProcessResponse. It follows the same cycle as ModelListener. The
 * constructor builds the callback address from the local IP, start registers a wildcard prefix on
 * the port and service path and spawns run, and stop clears isStarted before stopping the
 * listener. Each successfully handled request is acknowledged with a marshalled
 * sendASyncResponseResponse inside a SOAP envelope.
 */
using System.IO;
using System.Net;
using System.Text;
using System;
using fr_ixvitor_gind_model;
using System.Threading;
using gind_csharp_utils;

namespace brivonor
{
    public abstract class ProcessResponseListener
    {

        private String serviceName;
        private bool isStarted = false;
        private int port = -1;
        private HttpListener listener = new HttpListener();
        public ProcessResponseListener(int port, String serviceName)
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
        public String callbackAddress { get; set; }


        public Boolean isReady()
        {
            return this.isStarted;
        }

        public void start()
        {
            if (listener.IsListening)
            {
                throw new InvalidOperationException("Server is currently running.");
            }
            listener.Prefixes.Clear();
            String uri = "http://*:" + port + "/" + serviceName + "/";
            listener.Prefixes.Clear();
            listener.Prefixes.Add(uri);

            try
            {
                listener.Start();
            }
            catch (HttpListenerException e)
            {
                // Error code 5 gets a message explaining how to run elevated or reserve the URL
                // with netsh. Other codes are rethrown unchanged.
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
            // The flag is set only after Start succeeds, so isReady stays false when start throws.
            this.isStarted = true;
            Console.WriteLine("Listening...");
            Thread thread = new Thread(run);
            thread.Start();
        }
        public void run()
        {
            // The flag is read once per request. stop makes the pending GetContext throw, and the
            // loop then exits.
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

                    // The whole SOAP body is unmarshalled as one sendASyncResponse. A body of any
                    // other shape fails here, and the request is answered with status 500.
                    sendASyncResponse processResponse = XMLMarshaller.unmarshall<sendASyncResponse>((SOAPSender.ParseSoapMsgAndGetBody(received).OuterXml));
                    this.onReceiveProcessResponse(processResponse);

                    // The acknowledgement is built and sent only after the handler returns. If the
                    // handler throws, the sender gets 500 instead.
                    sendASyncResponseResponse responseMessage = new sendASyncResponseResponse();

                    var response = ctx.Response;
                    string responseString = SOAPSender.ConstructSoapRequest(XMLMarshaller.marshall(responseMessage), null);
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
                        // An error raised while started is rethrown and ends run. After stop it is
                        // ignored, and the loop condition ends the thread.
                        throw e;
                    }
                }
                catch (Exception e)
                {
                    // A request that can't be read or handled is answered with an error; the
                    // listener goes on with the next one.
                    Console.WriteLine(e.Message);
                    // ctx stays null if GetContext itself failed, so there is no response to
                    // answer.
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
            // Clearing the flag before Stop is what lets run treat the resulting exception as
            // shutdown.
            this.isStarted = false;
            listener.Stop();
        }

        /// <summary>
        /// This handler is called on the receive thread, and the HTTP reply waits until it returns.
        /// </summary>
        public abstract void onReceiveProcessResponse(sendASyncResponse response);
    }
}
