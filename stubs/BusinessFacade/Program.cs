// Stand-in for the business-facade server and the PiCi manager web service, which can't be had
// here. Started as
//   BusinessFacade <pici-url> <pici-table> <application-name>...
// it serves one business facade at ipc://<application-name>/BussinessFacade for each name, and
// the IPiciManager contract on basicHttpBinding at <pici-url>, whose GetPici(sn) answers from
// <pici-table>, a text file of "serial,batch" lines. It writes a line for each rule it answers,
// and runs until it is stopped.
using Evvitor.CaltaRex.Client.Framework.Common;
using Evvitor.CaltaRex.Client.Framework.Object;
using Evvitor.CaltaRex.Client.Framework.Proxy.ServicePiCi;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using System.ServiceModel;
using System.Threading;

namespace BusinessFacade
{
    public class BussinessFacade : MarshalByRefObject, IRequestResponder
    {
        private readonly ConcurrentDictionary<string, MessageListener> listeners = new ConcurrentDictionary<string, MessageListener>();

        public override object InitializeLifetimeService() => null;

        public Response RespondToRequest(Credential credential, Request request)
        {
            return request is PackedRequest packed ? new PackedResponse(Respond(packed.Unpack())) : Respond(request);
        }

        private Response Respond(Request request)
        {
            var args = (request as ParamDictionaryRequest)?.Data;
            switch (request.Command)
            {
                case "AppRule.RegisteApp":
                    listeners[args["name"].ToString()] = (MessageListener)args["listener"];
                    return Answer(true, "Registered " + args["name"]);
                case "AppRule.UnRegisteApp":
                    string name = ((ParamRequest<ApplicationName>)request).Data.ToString();
                    return Answer(listeners.TryRemove(name, out _), "Unregistered " + name);
                case "AppRule.SendMessageToApp":
                    string app = args["appname"].ToString();
                    if (!listeners.TryGetValue(app, out MessageListener listener))
                    {
                        return Answer(false, "No application " + app + " is registered");
                    }
                    listener.ReceiveMessage(new List<MessageRequest> { (MessageRequest)args["request"] });
                    return Answer(true, "Message delivered to " + app);
                case "FrameworkRule.Log":
                    return Answer(true, string.Format("Log {0} {1} {2}", args["module"], args["action"], args["param"]));
                default:
                    return Answer(false, "Unknown rule " + request.Command);
            }
        }

        private static Response Answer(bool success, string message)
        {
            Console.WriteLine(message);
            return new Response(success, message);
        }
    }

    public class PiciManager : IPiciManager
    {
        public static Dictionary<string, string> Batches = new Dictionary<string, string>();

        public string GetPici(string sn) => Batches.TryGetValue(sn, out string batch) ? batch : "";
    }

    class Program
    {
        static void Main(string[] args)
        {
            PiciManager.Batches = File.ReadAllLines(args[1]).Select(l => l.Split(',')).Where(p => p.Length == 2)
                .ToDictionary(p => p[0].Trim(), p => p[1].Trim());
            var pici = new ServiceHost(typeof(PiciManager), new Uri(args[0]));
            pici.AddServiceEndpoint(typeof(IPiciManager), new BasicHttpBinding(), "");
            pici.Open();

            foreach (string name in args.Skip(2))
            {
                var properties = new Hashtable { ["portName"] = name, ["name"] = "BussinessFacade " + name };
                var serverSink = new BinaryServerFormatterSinkProvider { TypeFilterLevel = TypeFilterLevel.Full };
                ChannelServices.RegisterChannel(new IpcChannel(properties, new BinaryClientFormatterSinkProvider(), serverSink), false);
            }
            RemotingServices.Marshal(new BussinessFacade(), "BussinessFacade");
            Console.WriteLine("Serving " + string.Join(", ", args.Skip(2)) + "; PiCi manager at " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
