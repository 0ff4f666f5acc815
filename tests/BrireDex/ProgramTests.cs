/*
 * Runs the BrireDex.Proxy entry point through ProgramRun.Main with command-line arguments, then
 * checks the exit code and the text written to standard output and standard error. Each test gets
 * its own temporary folder holding an invoice JSON and a PDF, and Config writes a configuration
 * whose eDocuments endpoint is a file URI inside that folder, so ApiClient keeps the company's
 * settings, invoices and feed there. The commands build on one another: create-settings comes
 * before send-invoice, and the invoice id that send-invoice prints is what get-status takes.
 * Success is exit code 1 and failure is -1.
 */
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests.BrireDex
{
    public class ProgramTests : IDisposable
    {
        private static readonly Assembly Program = Assembly.Load("BrireDex.Proxy");
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets a folder of its own, and
        /// Dispose deletes it.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "bridex-" + Guid.NewGuid());

        public ProgramTests()
        {
            Directory.CreateDirectory(folder);
            // Number and Total have no InvoiceDto properties, so when the invoice is read into
            // InvoiceDto they go into Content through JsonExtensionData and are stored as they
            // were read.
            File.WriteAllText(Path.Combine(folder, "invoice.json"), "{\"Number\":\"F-001\",\"Total\":12.5}");
            File.WriteAllBytes(Path.Combine(folder, "invoice.pdf"), new byte[] { 37, 80, 68, 70 });
        }

        public void Dispose() => Directory.Delete(folder, true);

        /// <summary>
        /// chorusUser is the value that MissingChorusCredentialsRejectTheDelivery blanks; name sets
        /// the file name inside the test folder.
        /// </summary>
        private string Config(string chorusUser = "user", string name = "config.json")
        {
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, new JObject
            {
                ["ProductName"] = "Tests",
                ["OrganisationId"] = "6f1c2a34-0d6b-4c1e-9a3f-2b7d5e8c9a10",
                ["CompanyId"] = "0b9e7d42-3c1a-4f5e-8d2b-7a6c5e4d3f21",
                ["SigningKey"] = "key",
                ["ChorusProUser"] = chorusUser,
                ["ChorusProPassword"] = "password",
                ["InvoicePaymentsApiEDocumentsEndpoint"] = new Uri(Path.Combine(folder, "store")).AbsoluteUri
            }.ToString());
            return path;
        }

        private static ProgramRun Run(params string[] args) => ProgramRun.Main(Program, args);

        private ProgramRun Send(string config) =>
            Run("send-invoice", config, Path.Combine(folder, "invoice.json"), Path.Combine(folder, "invoice.pdf"));

        /// <summary>
        /// Requires exit code 1 and returns the 36-character id captured after -eDocsInvoiceID= at
        /// the start of the output.
        /// </summary>
        private string SendInvoice(string config)
        {
            var run = Send(config);
            Assert.Equal(1, run.ExitCode);
            return Regex.Match(run.Out, "^-eDocsInvoiceID=\"([0-9a-f-]{36})\"").Groups[1].Value;
        }

        [Fact]
        public void CreateSettingsPrintsNothingAndReturnsOneEvenWhenTheyExist()
        {
            string config = Config();
            var first = Run("create-settings", config);
            var second = Run("create-settings", config);
            // The second run finds the settings already there and must still return 1; only its
            // exit code is checked.
            Assert.Equal((1, "", 1), (first.ExitCode, first.Out, second.ExitCode));
        }

        [Fact]
        public void SendInvoicePrintsTheNewInvoiceId()
        {
            string config = Config();
            Run("create-settings", config);
            var run = Send(config);
            Assert.Equal(1, run.ExitCode);
            // The pattern is anchored at both ends, so the output must be this one line, ended by
            // either kind of line break.
            Assert.Matches("^-eDocsInvoiceID=\"[0-9a-f-]{36}\"\r?\n$", run.Out);
        }

        [Fact]
        public void GetStatusPrintsTheChorusAndEDocsStatuses()
        {
            string config = Config();
            Run("create-settings", config);
            var run = Run("get-status", config, SendInvoice(config));
            Assert.Equal(1, run.ExitCode);
            // Both credentials are set, so GenerateSmartInvoice finds none missing, marks the
            // destination Accepted and sets the feed item's status to Sent.
            Assert.Equal("-InvoiceChorusStatus=\"Accepted\"-InvoiceEDocsStatus=\"Sent\"", run.Out.Trim());
        }

        [Fact]
        public void GetStatusAllWritesEveryInvoiceAndDeletesTheConfiguration()
        {
            string config = Config();
            Run("create-settings", config);
            string id = SendInvoice(config);
            string result = Path.Combine(folder, "result.json");
            var run = Run("get-status-all", config, result);
            Assert.Equal(1, run.ExitCode);
            // get-status-all deletes the configuration file after it writes the result file.
            Assert.False(File.Exists(config));
            // Single requires exactly one entry in invoiceList, because only one invoice was sent.
            var invoice = JObject.Parse(File.ReadAllText(result))["invoiceList"].Single();
            Assert.Equal(id, (string)invoice["InvoiceId"]);
            Assert.Equal("Accepted", (string)invoice["InvoiceChorusStatus"]);
        }

        [Fact]
        public void ArgumentErrorsGoToStandardErrorWithMinusOne()
        {
            var none = Run();
            var wrongCount = Run("send-invoice", Config());
            Assert.Equal((-1, -1), (none.ExitCode, wrongCount.ExitCode));
            Assert.Contains("you have to pass a command", none.Error);
            Assert.Contains("Wrong number of arguments to be able to send an invoice", wrongCount.Error);
            // Argument errors go only to standard error, so standard output stays empty for both
            // runs.
            Assert.Equal("", none.Out + wrongCount.Out);
        }

        [Fact]
        public void GetStatusOfAnUnknownInvoiceSaysItDoesNotExist()
        {
            string config = Config();
            Run("create-settings", config);
            SendInvoice(config);
            // This id was never issued. The program exits -1 and writes the not-found text to
            // standard output, not to standard error.
            var run = Run("get-status", config, "00000000-0000-0000-0000-000000000001");
            Assert.Equal(-1, run.ExitCode);
            Assert.Contains("n'existe pas sur Chorus Pro", run.Out);
        }

        [Fact]
        public void MissingChorusCredentialsRejectTheDelivery()
        {
            // ChorusProUser is empty while the password is still set, so GenerateSmartInvoice
            // lists only x-username as missing. It rejects that destination and sets the feed item
            // to Error, yet the send still exits 1.
            string config = Config(chorusUser: "");
            Run("create-settings", config);
            var send = Send(config);
            Assert.Equal(1, send.ExitCode);
            Assert.Contains("-InvoiceChorusMessage=\"Chorus Pro delivery rejected: missing x-username\"", send.Out);
            string id = Regex.Match(send.Out, "-eDocsInvoiceID=\"([^\"]+)\"").Groups[1].Value;
            var status = Run("get-status", config, id);
            Assert.StartsWith("-InvoiceChorusStatus=\"Rejected\"-InvoiceEDocsStatus=\"Error\"", status.Out);
            Assert.Contains("missing x-username", status.Out);
        }

        [Fact]
        public void SendInvoiceBeforeCreateSettingsFails()
        {
            var run = Send(Config());
            Assert.Equal(-1, run.ExitCode);
            // With no settings.json, GetCompanySettings, which GenerateSmartInvoice calls first,
            // throws "The company has no settings."; the program prints that message as
            // InvoiceChorusMessage and exits -1.
            Assert.Equal("-InvoiceChorusMessage=\"The company has no settings.\"", run.Out.Trim());
        }
    }
}
