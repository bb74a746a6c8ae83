using System;
using System.IO;
using System.Net;
using System.Threading;
using fr_ixvitor_gind_model;
using gind_csharp_utils;

namespace fenrato
{
    public abstract class AppTaskListener
    {
        private int port = -1;
        private HttpListener listener = new HttpListener();
        private bool isStarted = false;
        public AppTaskListener(int port) {
            if (!HttpListener.IsSupported)
            {
                throw new Exception(
                "Windows XP SP2 or Server 2003 is required to use the HttpListener class.");
            }
            this.port = port;
            
        }
        /// <summary>
        /// Set through affectUser. start reads this user's id once, so changing the user after
        /// start leaves the listener on the old path.
        /// </summary>
        public AppUser user { get; set; }
        /// <summary>
        /// Stays null until start runs. AppUser.login with task subscription sends this value, so
        /// start must come first.
        /// </summary>
        public String callbackAddress { get; set; }
        
        public void affectUser(AppUser user)
        {
            this.user = user;   
        }

        public Boolean isReady()
        {
            return isStarted;
        }

        public void start()
        {
            // A user is required because its id forms both the listening path and the callback
            // address.
            if(user == null)
            {
                throw new Exception("None user is affected to this listener !!!");
            }

            if (listener.IsListening)
            {
                throw new InvalidOperationException("Server is currently running.");
            }
            listener.Prefixes.Clear();
            String uri = "http://*:" + port + "/" + user.getId() + "/";
            this.callbackAddress = "http://" + IPUtil.GetLocalIPAddress() + ":" + port + "/" + user.getId() + "/";
            listener.Prefixes.Clear();
            listener.Prefixes.Add(uri);

            try
            {
                listener.Start();
            }
            catch (HttpListenerException e)
            {
                // Error code 5 is wrapped with instructions to run elevated or reserve the prefix
                // with netsh. Other codes are rethrown as they are.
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
            this.isStarted = true;
            Console.WriteLine("Listening...");
            Thread thread = new Thread(run);
            thread.Start();
        }
        public void run()
        {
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
                    new System.IO.StreamReader(requestStream, System.Text.Encoding.UTF8))

                        received = sr.ReadToEnd();
                    // The body is JSON, not SOAP. A malformed body throws here and is answered
                    // with 500.
                    toDo toDo = JSONMarshaller.unmarshall<toDo>(received);
                    if(toDo.userId == null)
                    {
                        throw new Exception("No userId on toDo");
                    }
                    if (!toDo.userId.Equals(user.getId()))
                    {
                        throw new Exception("Internal Error: this task not correspond to userid");
                    }
                    if(toDo.task != null)
                    {
                        AppTask appTask = new AppTask(toDo.task, user);
                        user.addOrReplaceInTodoList(appTask);
                        this.onReceiveTask(appTask);
                    }
                    toDoResponse taskResponse = new toDoResponse();
                    taskResponse.received = true;
                    var response = ctx.Response;
                    var responseString = JSONMarshaller.marshall<toDoResponse>(taskResponse);
                    var buffer = System.Text.Encoding.UTF8.GetBytes(responseString);
                    response.ContentLength64 = buffer.Length;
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
                        // A failure while started ends run by rethrowing. After stop, the
                        // exception is expected and the loop condition ends the thread.
                        throw e;
                    }
                }
                catch (Exception e)
                {
                    // A request that can't be read or handled is answered with an error; the
                    // listener goes on with the next one.
                    Console.WriteLine(e.Message);
                    // ctx is null if GetContext itself failed, so there is no response to close.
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
            // The flag is cleared first so the exception from the blocked GetContext is taken as
            // shutdown.
            this.isStarted = false;
            listener.Stop();
        }

        public abstract void onReceiveTask(AppTask newTask);
    }
}
