// Plays the host application's part for the client framework: ClientHost <application-name> <serial-number>
using Evvitor.CaltaRex.Client.Framework.Common;
using Evvitor.CaltaRex.Client.Framework.Object;
using Evvitor.CaltaRex.Client.Framework.Proxy;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ClientHost
{
    class Program
    {
        static void Main(string[] args)
        {
            // Creating the WPF Application sets Application.Current for this AppDomain even though
            // the instance is dropped, and a second one in the same AppDomain would throw.
            new System.Windows.Application();
            // The handler is attached before Init; it prints the Data of every MessageRequest in
            // the delivered list, joined by commas.
            Proxy.OnResponseMessage += (sender, e) => Console.WriteLine("Message: " + string.Join(", ", e.Message.Select(m => m.Data)));

            // args[0] is the application name, so running with no arguments throws
            // IndexOutOfRangeException here.
            Proxy.Init(new ApplicationName(args[0]), out bool connected);
            Console.WriteLine("Connected: " + connected + " as " + Proxy.CurrentCredential.ApplicationName);

            // NeedPacking asks for the request to travel serialised and compressed, as a
            // PackedRequest.
            var log = new ParamDictionaryRequest("FrameworkRule.Log", new Dictionary<string, object> { ["module"] = "ClientHost", ["action"] = "request", ["param"] = "packed" }) { NeedPacking = true };
            Response response = Proxy.ProcessRequest(log);
            Console.WriteLine("Response: " + response.Success + " " + response.Message);

            Proxy.LogInfo("ClientHost", "start", args[0]);
            // The target is args[0], this program's own application name.
            Proxy.SendMessageToApp(args[0], new MessageRequest(MessageRequestEnum.ShowText, "hello"));
            // args[1] is the serial number from the usage line, so a second argument is required
            // before this point.
            Console.WriteLine("PiCi of " + args[1] + ": " + Proxy.GetPici(args[1]));
            Proxy.Stop();
        }
    }
}
