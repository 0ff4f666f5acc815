/*
 * Drives the static Evvitor Proxy against a BusinessFacade.exe process that the Server fixture
 * starts under mono. The tests check registration, request handling, messaging, logging, batch
 * lookup and shutdown. Proxy keeps its state from one call to the next, so ByName runs the tests
 * in the ordinal order of their method names and the Job prefixes set the sequence. Job0 runs
 * before any server exists, Job1 starts the server, and Job6 stops the proxy. Through
 * IClassFixture, xUnit shares one Server across the class and disposes it after the last test,
 * which kills the process.
 */
using Evvitor.CaltaRex.Client.Framework.Common;
using Evvitor.CaltaRex.Client.Framework.Object;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Channels;
using System.Threading;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;
using Proxy = Evvitor.CaltaRex.Client.Framework.Proxy.Proxy;

namespace Tests.Evvitor
{
    /// <summary>
    /// Proxy is static: its tests run in the order of their names, and Stop comes last.
    /// </summary>
    public class ByName : ITestCaseOrderer
    {
        /// <summary>
        /// Ordinal comparison keeps the order free of culture rules. Tests with the same prefix,
        /// such as the three Job2 tests, are ordered by the rest of their names.
        /// </summary>
        public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> testCases) where T : ITestCase =>
            testCases.OrderBy(t => t.TestMethod.Method.Name, StringComparer.Ordinal);
    }

    /// <summary>
    /// The business-facade stand-in, run as a process once the first test starts it.
    /// </summary>
    public class Server : IDisposable
    {
        private Process process;
        /// <summary>
        /// The process's output callback fills this list on another thread while WaitFor reads it
        /// on the test thread, so every access takes the lock.
        /// </summary>
        private readonly List<string> lines = new List<string>();

        public void Start(params string[] applications)
        {
            // The temporary file is the serial-to-batch table given to the server. Its one row
            // pairs SN-1 with B-7, which is what Job5 expects.
            string table = Path.GetTempFileName();
            File.WriteAllText(table, "SN-1,B-7\n");
            // The application names follow the table as further arguments; Job1 passes both First
            // and Second.
            process = Process.Start(new ProcessStartInfo("mono",
                $"\"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BusinessFacade.exe")}\" http://127.0.0.1:8732/PiciManagerTests \"{table}\" {string.Join(" ", applications)}")
            { UseShellExecute = false, RedirectStandardOutput = true });
            // e.Data is null when the stream ends, which is why WaitFor checks each line with
            // l?.Contains.
            process.OutputDataReceived += (sender, e) => { lock (lines) lines.Add(e.Data); };
            process.BeginOutputReadLine();
            // Start fails the calling test if no "Serving" line appears within WaitFor's 10 s.
            Assert.True(WaitFor("Serving"));
        }

        /// <summary>
        /// Waits up to 10 s for a line of the server's output that contains the text.
        /// </summary>
        public bool WaitFor(string text) => SpinWait.SpinUntil(() => { lock (lines) return lines.Any(l => l?.Contains(text) == true); }, 10000);

        /// <summary>
        /// process is still null if Start never ran, for example when Job1 fails before calling it.
        /// </summary>
        public void Dispose() => process?.Kill();
    }

    [TestCaseOrderer("Tests.Evvitor.ByName", "Tests")]
    public class ProxyTests : IClassFixture<Server>
    {
        private const string First = "EvvitorTestsFirst", Second = "EvvitorTestsSecond";
        private readonly Server server;

        public ProxyTests(Server server) => this.server = server;

        private static Request Log(string param) =>
            new ParamDictionaryRequest("FrameworkRule.Log", new Dictionary<string, object> { ["module"] = "tests", ["action"] = "log", ["param"] = param });

        [Fact]
        public void Job0_GetPiciIsEmptyWhileTheServiceIsDown()
        {
            // No server is running yet, and the lookup is expected to give an empty result rather
            // than throw.
            Assert.Equal("", Proxy.GetPici("SN-1"));
        }

        [Fact]
        public void Job1_InitRegistersTheApplicationOnceTheServerIsUp()
        {
            // Init returns true while the server is down but reports connected as false. Once the
            // server starts, the test waits up to 10 s for CurrentCredential to name First.
            Assert.True(Proxy.Init(new ApplicationName(First), out bool connected));
            Assert.False(connected);
            server.Start(First, Second);
            Assert.True(SpinWait.SpinUntil(() => Proxy.CurrentCredential.ApplicationName == First, 10000));

            // With the server up, a second Init connects at once and makes Second the current
            // application, the name that Job3 and Job6 rely on.
            Proxy.Init(new ApplicationName(Second), out connected);
            Assert.True(connected);
            Assert.Equal(Second, Proxy.CurrentCredential.ApplicationName);
        }

        [Fact]
        public void Job2_ProcessRequestAnswersSynchronouslyAndAsynchronously()
        {
            Assert.True(Proxy.ProcessRequest(Log("sync")).Success);
            Assert.True(Proxy.ProcessRequest(Log("async"), false).Success);
        }

        [Fact]
        public void Job2_UnknownRuleGivesTheServersFailure()
        {
            Response response = Proxy.ProcessRequest(new ParamRequest<string>("AppRule.Nothing", "x"));
            // The server's failure comes back as Success false with its text in Message, not as an
            // exception.
            Assert.Equal((false, "Unknown rule AppRule.Nothing"), (response.Success, response.Message));
        }

        [Fact]
        public void Job2_PackedRequestComesBackUnpacked()
        {
            Request request = Log("packed");
            request.NeedPacking = true;
            Response response = Proxy.ProcessRequest(request);
            // The exact type must be Response and not a subclass; the Message echoes the module,
            // the action and the param.
            Assert.Equal(typeof(Response), response.GetType());
            Assert.Equal("Log tests log packed", response.Message);
        }

        [Fact]
        public void Job3_SendMessageToAppReachesOnResponseMessageAndMessageListenerOfRegisteredApplicationsOnly()
        {
            var received = new List<string>();
            // One handler is attached to both events. Two "hello" entries show that each event
            // fired once for Second, and no "lost" entry shows that nothing is delivered for a
            // name that is not registered; the server logs that case instead.
            EventHandler<MessageEventArgs> handler = (sender, e) => received.AddRange(e.Message.Select(m => m.Data));
            Proxy.OnResponseMessage += handler;
            Proxy.MessageListener.Message += handler;
            Proxy.SendMessageToApp(Second, new MessageRequest(MessageRequestEnum.ShowText, "hello"));
            Proxy.SendMessageToApp("EvvitorTestsNobody", new MessageRequest(MessageRequestEnum.ShowText, "lost"));
            // The handlers are removed before the asserts, so the static events hold no handler
            // from this test afterwards.
            Proxy.OnResponseMessage -= handler;
            Proxy.MessageListener.Message -= handler;
            Assert.Equal(new[] { "hello", "hello" }, received);
            Assert.True(server.WaitFor("No application EvvitorTestsNobody is registered"));
        }

        [Fact]
        public void Job4_LogInfoReachesTheServersLog()
        {
            Proxy.LogInfo("tests", "info", "reached");
            Assert.True(server.WaitFor("Log tests info reached"));
        }

        [Fact]
        public void Job5_GetPiciReturnsTheBatchOfAKnownSerial()
        {
            // SN-1 is in the table and SN-2 is not.
            Assert.Equal(("B-7", ""), (Proxy.GetPici("SN-1"), Proxy.GetPici("SN-2")));
        }

        [Fact]
        public void Job6_StopUnregistersAndClosesTheChannels()
        {
            Proxy.Stop();
            // Stop unregisters Second, the last application that Init named, and leaves no
            // remoting channel registered.
            Assert.True(server.WaitFor("Unregistered " + Second));
            Assert.Empty(ChannelServices.RegisteredChannels);
        }
    }
}
