/*
 * Sends Request objects over .NET Remoting IPC to a server-side IRequestResponder and returns the
 * Response, as a static client-side gateway. The static constructor registers an IPC channel whose
 * port name is a fresh GUID and hooks the message listener. Init must run first: it binds the
 * remote facade by application name, uses a named mutex so a second instance asks the first to
 * show its window and then shuts down, and registers the app, retrying in the background until
 * connected. Each request runs on its own background thread, and timeouts or exceptions become
 * shared failure responses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Channels.Ipc;
using Evvitor.CaltaRex.Client.Framework.Common;
using System.Runtime.Remoting.Channels;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Remoting.Channels.Http;
using Evvitor.CaltaRex.Client.Framework.Object;
using System.Threading;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace Evvitor.CaltaRex.Client.Framework.Proxy
{
    public static class Proxy
    {
        /// <summary>
        /// Event arguments that carry a single Response; the getter and setter read and replace the
        /// same stored field.
        /// </summary>
        public class ResponseMessageEventArgs : EventArgs
        {
            /// <summary>
            /// Response message
            /// </summary>
            private Response _r;

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="response">response message</param>
            public ResponseMessageEventArgs(Response response)
            {
                _r = response;
            }

            /// <summary>
            /// Get or set response message
            /// </summary>
            public Response response
            {
                get
                {
                    return _r;
                }

                set
                {
                    _r = value;
                }
            }
        }

        /// <summary>
        /// User32 calls used by messagelistener_Message to restore and bring forward this process's
        /// main window.
        /// </summary>
        [DllImport("User32.dll")]
        private static extern Boolean ShowWindowAsync(IntPtr hWnd, int cmdShow);
        [DllImport("User32.dll")]
        private static extern Boolean SetForegroundWindow(IntPtr hWnd);
        [System.Runtime.InteropServices.DllImport("User32.dll")]
        private static extern bool UpdateWindow(IntPtr hWnd);

        /// <summary>
        /// Win32 show command passed to ShowWindowAsync, which restores and shows the window.
        /// </summary>
        private const int SW_SHOWNORMAL = 1; 
        /// <summary>
        /// Both have Success false: the first is used when no response exists after the join ends,
        /// the second when the remote call throws, so neither marks the proxy connected.
        /// </summary>
        private static readonly Response NullValueResponse = new Response(false, "服务器没有返回值");
        private static readonly Response ProcessFailedResponse = new Response(false, "处理请求失败");

        /// <summary>
        /// The same instance is sent to the server in Connect's registration arguments, and its
        /// Message event feeds messagelistener_Message.
        /// </summary>
        private static MessageListener messagelistener = new MessageListener();
        /// <summary>
        /// Stays Credential.Empty until a successful registration in Connect; every remote call
        /// sends it.
        /// </summary>
        private static Credential currentCredential = Credential.Empty;
        /// <summary>
        /// Kept in a static field so the named mutex stays referenced for the life of the process.
        /// </summary>
        private static Mutex mutex;

        public static readonly MessageListener MessageListener = messagelistener;        
        public static Credential CurrentCredential
        {
            get { return Proxy.currentCredential; }
        }
        /// <summary>
        /// Assigned in Init; until then any request fails with ProcessFailedResponse through the
        /// caught exception.
        /// </summary>
        private static IRequestResponder bussinessFacade;
        private static ApplicationName appname;

        /// <summary>
        /// -1 makes synchronous requests wait without a timeout, because JoinThread treats any
        /// negative value as an unbounded join.
        /// </summary>
        private static int minProcessRequestCost = -1;
        /// <summary>
        /// A GUID string used both as this process's IPC port name and inside the credential, so
        /// each process gets a distinct port.
        /// </summary>
        private static string channelname;
        /// <summary>
        /// Registers one IPC channel with client and server sinks, so the listener passed to the
        /// server in Connect can be called back over this process's port.
        /// </summary>
        static Proxy()
        {
            messagelistener.Message += new EventHandler<MessageEventArgs>(messagelistener_Message);

            BinaryClientFormatterSinkProvider cp = new BinaryClientFormatterSinkProvider();
            BinaryServerFormatterSinkProvider sp = new BinaryServerFormatterSinkProvider();
            sp.TypeFilterLevel = TypeFilterLevel.Low;

            channelname = Guid.NewGuid().ToString();

            System.Collections.Hashtable ht = new System.Collections.Hashtable();
            ht["typeFilterLevel"] = TypeFilterLevel.Low;
            ht["port"] = 0;
            ht["portName"] = channelname;
            ht["name"] = "BussinessFacadeProxy";
            ht["authorizedGroup"] = "Everyone";
            IChannel chn = new IpcChannel(ht, cp, sp);
            ChannelServices.RegisterChannel(chn, false);

            // Cancellation support lets Stop's CancelAsync end the retry loop.
            connectorWorker.DoWork += new DoWorkEventHandler(connector_DoWork);
            connectorWorker.WorkerSupportsCancellation = true;
        }

        /// <summary>
        /// Calls Connect every 500 ms until connected is true, checking for cancellation only at
        /// the top of each pass; any other successful ProcessRequest also sets connected and ends
        /// the loop.
        /// </summary>
        private static void connector_DoWork(object sender, DoWorkEventArgs e)
        {
            while (!connected)
            {
                if (connectorWorker.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }

                connected = Connect();
                Thread.Sleep(500);
            }
        }
        
        /// <summary>
        /// Only a batch of exactly one ShowText message with data "show" restores and focuses the
        /// main window; every batch, that one included, is then forwarded to OnResponseMessage
        /// subscribers with a null sender.
        /// </summary>
        private static void messagelistener_Message(object sender, MessageEventArgs e)
        {
            var list = e.Message;
            if (list.Count == 1)
            {                
                var one = list[0];
                if (one != null && one.MessageRequestCommand == MessageRequestEnum.ShowText)
                {
                    switch (((ParamRequest<string>)one).Data)
                    {
                        case "show":
                            ShowWindowAsync(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle, SW_SHOWNORMAL);  //显示
                            UpdateWindow(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle);
                            SetForegroundWindow(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle);
                            break;
                        default:
                            break;
                    }
                }
            }

            if (onResponseMessage != null)
            {
                onResponseMessage(null, e);
            }
        }

        /// <summary>
        /// Response message event
        /// </summary>
        private static event EventHandler<MessageEventArgs> onResponseMessage;

        /// <summary>
        /// The accessors are synchronized on the Proxy type, so concurrent subscribe and
        /// unsubscribe calls do not lose handlers.
        /// </summary>
        public static event EventHandler<MessageEventArgs> OnResponseMessage
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                onResponseMessage += value;
            }

            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                onResponseMessage -= value;
            }
        }

        /// <summary>
        /// 系统初始化
        /// </summary>
        /// <param name="appname"></param>
        /// <returns></returns>
        public static bool Init(ApplicationName appname, out bool ServiceConnected)
        {
            Proxy.appname = appname;
            ServiceConnected = false;

            // Activator.GetObject only builds a proxy for this URL and does not contact the
            // server, so an unreachable server shows up later as failed responses.
            string url = "ipc://" + appname.ToString() + "/BussinessFacade";
            bussinessFacade = Activator.GetObject(typeof(IRequestResponder), url) as IRequestResponder;

            bool firstApp = true;
            // firstApp comes back false when another process already owns a mutex with this
            // application name.
            mutex = new Mutex(true, appname.ToString(), out firstApp);

            // Second instance: a synchronous request asks the server to relay "show" to the
            // running instance, then the WPF application shuts down and Init returns false.
            if (!firstApp)
            {
                Dictionary<string, object> args = new Dictionary<string, object>(2);
                MessageRequest mr = new MessageRequest(MessageRequestEnum.ShowText, "show");
                args.Add("appname", appname);
                args.Add("request", mr);
                Request request = new ParamDictionaryRequest("AppRule.SendMessageToApp", args);
                ProcessRequest(request);

                System.Windows.Application.Current.Shutdown();
                return false;
            }

            // One synchronous attempt here; on failure the worker keeps retrying while Init still
            // returns true, so ServiceConnected reflects only this first attempt.
            connected = Connect();
            ServiceConnected = connected;

            if (!connected)
            {
                connectorWorker.RunWorkerAsync();
            }
            return true;
        }

        static bool connected = false;
        static BackgroundWorker connectorWorker = new BackgroundWorker();

        /// <summary>
        /// Registers the application name and listener with the server; on success the credential
        /// is built from the application name and this process's channel name.
        /// </summary>
        public static bool Connect()
        {
            Dictionary<string, object> args = new Dictionary<string, object>();
            args["name"] = appname;
            args["listener"] = messagelistener;
            Request request = new ParamDictionaryRequest("AppRule.RegisteApp", args);
            Response response = ProcessRequest(request);
            if (response.Success)
            {
                currentCredential = new Credential(appname.ToString(), channelname);
            }
            return response.Success;
        }

        /// <summary>
        /// 同步处理请求
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public static Response ProcessRequest(Request request)
        {
            return ProcessRequest(request, true);
        }

        /// <summary>
        /// 将请求发送到Server并处理。分别为对应的异步和同步两种方法。
        /// </summary>
        /// <param name="request">要发送的请求</param>
        /// <param name="syn">同步、异步两种处理方法选择</param>
        /// <returns>处理结果</returns>
        public static Response ProcessRequest(Request request, bool syn)
        {
            // Each call starts a new thread. Synchronous calls wait minProcessRequestCost
            // (unbounded at -1); others wait at most 1000 ms, so a remote call taking 3 s returns
            // NullValueResponse while its thread keeps running.
            Response response;
            ProcessRequestThread prt = new ProcessRequestThread(request);
            if (syn)
            {
                prt.JoinThread(minProcessRequestCost);
            }
            else
            {
                prt.JoinThread(1000);
            } 
            response = prt.Response;

            if (response == null)
            {
                response = NullValueResponse;
            }

            // Any successful response marks the proxy connected, which also stops the retry loop.
            if (response.Success)
            {
                connected = true;
            }

            return response;
        }

        /// <summary>
        /// Sends a log entry with the 1 s bounded wait and ignores the result.
        /// </summary>
        public static void LogInfo(string module, string action, string param)
        {
            Dictionary<string, object> paras = new Dictionary<string, object>();
            paras["module"] = module;
            paras["action"] = action;
            paras["param"] = param;
            Request request = new ParamDictionaryRequest("FrameworkRule.Log", paras);
            ProcessRequest(request, false);
        }


        /// <summary>
        /// Relays a command to the named application through the server; the result is discarded.
        /// </summary>
        public static void SendMessageToApp(string app, Request command, bool syn)
        {
            Dictionary<string, object> args = new Dictionary<string, object>(2);            
            args["appname"] = app;
            args["request"] = command;
            Request request = new ParamDictionaryRequest("AppRule.SendMessageToApp", args);
            ProcessRequest(request, syn);
        }

        public static void SendMessageToApp(string app, Request command)
        {
            SendMessageToApp(app, command, true);
        }

        public static void Stop()
        {
            // The unregister request goes out before the channels are removed.
            Request unregisterrequest = new ParamRequest<ApplicationName>("AppRule.UnRegisteApp", appname);
            ProcessRequest(unregisterrequest);

            //注销所有Channels
            IChannel[] allRegisteredChannels = ChannelServices.RegisteredChannels;
            // Unregisters every channel in the application domain, not only the one this class
            // created.
            foreach (IChannel chnnel in allRegisteredChannels)
            {
                ChannelServices.UnregisterChannel(chnnel);
            }

            connectorWorker.CancelAsync();
            return;
        }


        /// <summary>
        /// Holds one request and the thread that runs it; the worker thread writes response, and
        /// the caller reads it after JoinThread.
        /// </summary>
        private class ProcessRequestThread
        {
            Request request;
            Thread thread;
            Response response;

            public Response Response
            {
                get { return response; }
            }
            public ProcessRequestThread(Request request)
            {
                this.request = request;
                thread = new Thread( new ThreadStart( RunMethod ));
                // A background thread does not keep the process alive if a request never returns.
                thread.IsBackground = true;
                thread.Start();
            }

            public void JoinThread(int timeout)
            {
                if (timeout >= 0)
                {
                    thread.Join(timeout);
                }
                else
                {
                    thread.Join();
                }
            }

            private void RunMethod()
            {
                try
                {
                    // Requests that ask for packing are wrapped; packed responses are unpacked,
                    // and other responses are returned as received.
                    if (request.NeedPacking)
                    {
                        request = new PackedRequest(request);
                    }

                    response = bussinessFacade.RespondToRequest(Proxy.CurrentCredential, request);

                    if (response != null && response is PackedResponse)
                    {
                        response = (response as PackedResponse).Unpack();
                    }
                }
                catch (Exception)
                {
                    response = ProcessFailedResponse;
                }
            }

            
        }

        /// <summary>
        /// Calls the GetPici operation through a WCF client and returns an empty string on any
        /// failure; the client is closed on success and aborted on failure, with the null check
        /// covering a constructor that threw.
        /// </summary>
        public static string GetPici(string sn )
        {
            string result = string.Empty;
            ServicePiCi.PiciManagerClient piciClient = null;
            try
            {
                piciClient = new ServicePiCi.PiciManagerClient();
                result = piciClient.GetPici(sn);
                piciClient.Close();
            }
            catch (Exception)
            {
                piciClient?.Abort();
            }

            return result;
        }
    }
}
