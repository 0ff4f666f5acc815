/*
 * Command-line tool that reads a JSON product configuration, builds an eDocs API client from it
 * and runs one of four commands named by the first argument: create company settings, send an
 * invoice with its PDF, report one invoice's status, or write the status of every invoice to a
 * JSON file. Main checks the argument count for the chosen command and then dispatches to it. Each
 * command runs its file and client calls inside CallMethodWithoutConsole, so their console output
 * is dropped, and then prints -Name="value" lines for the caller to parse. CatchExceptions wraps
 * every command, turning failures into an -InvoiceChorusMessage line and exit code -1, while
 * success returns 1.
 */
using Newtonsoft.Json;
using Sage.AuthService.Client.Library.Common.Interfaces;
using Sage.eDocs.Application.Model;
using Sage.eDocs.ApiClient;
using Sage.eDocs.Application.Mappers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace BrireDex.Proxy
{
    class Program
    {
        #region CommandControl

        /// <summary>
        /// Main reads args[0] as the command name, so at least one element must be present before
        /// the switch runs.
        /// </summary>
        private static void CheckCommandArguments(string[] args)
        {
            if (args.Length < 1)
            {
                // No command arguments
                throw new ArgumentException("No arguments for eDocs : you have to pass a command to execute");
            }
        }

        private static void CheckSendInvoiceArguments(string[] args)
        {
            // Four elements are needed: the command, then the configuration, invoice JSON and PDF
            // paths, which Main passes on as args[1] to args[3].
            if (args.Length != 4)
            {
                throw new ArgumentException("Wrong number of arguments to be able to send an invoice." + "\n"
                    + "Arguments should be ProductConfigurationPath, InvoiceJsonPath, InvoicePdfPath" + "\n"
                    + "Current arguments are " + string.Join(" ", args.Skip(1)));
            }
        }

        private static void CheckGetStatusArguments(string[] args)
        {
            // Three elements are needed: the command, the configuration path and the invoice id.
            if (args.Length != 3)
            {
                throw new ArgumentException("Wrong number of arguments to be able to retrieve the status of an invoice." + "\n"
                    + "Arguments should be ProductConfigurationPath, InvoiceId" + "\n"
                    + "Current arguments are " + string.Join(" ", args.Skip(1)));
            }
        }

        private static void CheckGetStatusAllArguments(string[] args)
        {
            // Three elements are needed: the command, the configuration path and the result file
            // path that Main passes to GetStatusAll as args[2].
            if (args.Length != 3)
            {
                throw new ArgumentException("Wrong number of arguments to be able to retrieve the status of all invoices." + "\n"
                    + "Arguments should be ProductConfigurationPath" + "\n"
                    + "Current arguments are " + string.Join(" ", args.Skip(1)));
            }
        }

        private static void CheckCreateSettingsArguments(string[] args)
        {
            // Two elements are needed: the command and the configuration path.
            if (args.Length != 2)
            {
                throw new ArgumentException("Wrong number of arguments to be able to create settings." + "\n"
                    + "Arguments should be ProductConfigurationPath" + "\n"
                    + "Current arguments are " + string.Join(" ", args.Skip(1)));
            }
        }

        /// <summary>
        /// Console.Out is swapped for StreamWriter.Null while m runs, so nothing written to
        /// standard output during the call can mix with the key=value lines the caller parses. The
        /// finally block puts the previous writer back even when m throws, so the catch in
        /// CatchExceptions can still print. Console.Error is not redirected.
        /// </summary>
        private static Result CallMethodWithoutConsole<Result>(Func<Result> m)
        {
            TextWriter oldConsoleOut = Console.Out;

            Console.SetOut(StreamWriter.Null);
            try
            {
                return m();
            }
            finally
            {
                Console.SetOut(oldConsoleOut);
            }
        }

        private static Int32 CatchExceptions(Func<Int32> m)
        {
            try
            {
                return m();
            }
            catch (Exception ex)
            {
                // Failures are reported on standard output in the same "-InvoiceChorusMessage"
                // form as service errors, and the exit code is -1. Double quotes in the message are
                // backslash-escaped, as in service errors, so the value stays whole.
                Console.WriteLine("-InvoiceChorusMessage=\"" + ex.Message.Replace("\"", "\\\"") + "\"");
                return -1;
            }
        }
        #endregion

        #region ProductConfiguration
        /// <summary>
        /// Newtonsoft.Json fills these properties by name from the configuration file, and any
        /// property missing from the file stays null. OrganisationId and CompanyId must hold GUID
        /// strings, because GetApiConfiguration parses them with new Guid.
        /// </summary>
        public class ProductConfiguration
        {
            public string ProductName { get; set; }
            public string OrganisationId { get; set; }
            public string CompanyId { get; set; }
            public string SigningKey { get; set; }
            public string ChorusProUser { get; set; }
            public string ChorusProPassword { get; set; }
            public string InvoicePaymentsApiEDocumentsEndpoint { get; set; }
            public string InvoicePaymentsApiAuthEndpoint { get; set; }
            public string InvoicePaymentsApiTokenServiceEndpoint { get; set; }
        }
        #endregion

        #region KeyStorage
        /// <summary>
        /// Keeps the signing key from the configuration in memory for the API client. ReadKey
        /// always returns the key given to the constructor, and WriteKey ignores its argument, so a
        /// key written by the client is not seen by later reads.
        /// </summary>
        public class StaticKeyStorage : IKeyStorage
        {
            public string StaticKey { get; set; }

            public StaticKeyStorage(string Key)
            {
                StaticKey = Key;
            }
            public string ReadKey()
            {
                return StaticKey;
            }

            public void WriteKey(string key)
            {
                //We don't need to store the key for now
            }
        }
        #endregion

        static int Main(string[] args)
        {
            try
            {
                CheckCommandArguments(args);

                // Each case checks its own argument count before indexing args, so a missing
                // argument ends up as an ArgumentException message rather than an index error.
                switch (args[0])
                {
                    case "create-settings":
                        {
                            CheckCreateSettingsArguments(args);
                            return CreateSettings(productConfigurationPath: args[1]);
                        }
                    case "send-invoice":
                        {
                            CheckSendInvoiceArguments(args);
                            return SendInvoice(productConfigurationPath: args[1], jsonPath: args[2], pdfPath: args[3]);
                        }
                    case "get-status":
                        {
                            CheckGetStatusArguments(args);
                            return GetStatus(productConfigurationPath: args[1], invoiceId: args[2]);
                        }
                    case "get-status-all":
                        {
                            CheckGetStatusAllArguments(args);
                            return GetStatusAll(productConfigurationPath: args[1], resultFilePath: args[2]);
                        }
                    default:
                        {
                            // An unknown command name returns -1 and prints nothing on either
                            // stream.
                            return -1;
                        }
                }
            }
            catch (Exception ex)
            {
                // Argument errors end here and go to standard error, whereas failures inside a
                // command are caught by CatchExceptions and reported on standard output.
                Console.Error.WriteLine(ex.Message);
                return -1;
            }
        }

        private static InvoiceDto GetInvoiceFromJson(string jsonPath)
        {
            var jsonContent = File.ReadAllText(jsonPath);

            // The deserializer is created for the SageEDocumentsFormat, and the cast throws
            // InvalidCastException if it returns anything other than an InvoiceDto.
            var deserializer = new DocumentConverterFactoryDto().CreateDeserializer(InvoiceDocumentFormatType.SageEDocumentsFormat);

            return (InvoiceDto)deserializer.Deserialize(jsonContent);
        }

        private static ProductConfiguration GetProductConfigurationFromJson(string jsonPath)
        {
            var jsonContent = File.ReadAllText(jsonPath);

            return JsonConvert.DeserializeObject<ProductConfiguration>(jsonContent);
        }

        /// <summary>
        /// new Guid throws FormatException on a malformed id and ArgumentNullException on a missing
        /// one. Both happen inside the commands, so they surface as an -InvoiceChorusMessage line
        /// with exit code -1.
        /// </summary>
        private static ApiConfiguration GetApiConfiguration(ProductConfiguration productConfiguration)
        {
            return new ApiConfiguration
            {
                ApiUrl = productConfiguration.InvoicePaymentsApiEDocumentsEndpoint,
                AuthUrl = productConfiguration.InvoicePaymentsApiAuthEndpoint,
                TokenUrl = productConfiguration.InvoicePaymentsApiTokenServiceEndpoint,
                CommonComponentVersion = "2.2.0.0",
                OrganisationId = new Guid(productConfiguration.OrganisationId),
                CompanyId = new Guid(productConfiguration.CompanyId),
                ProductName = productConfiguration.ProductName,
                KeyStorage = new StaticKeyStorage(productConfiguration.SigningKey),
                TimeOut = 36000
            };
        }

        /// <summary>
        /// Loads the configuration, invoice and PDF bytes, then submits them with Chorus Pro as the
        /// only destination. It prints the new invoice id and any delivery errors.
        /// </summary>
        private static Int32 SendInvoice(String productConfigurationPath, String jsonPath, String pdfPath)
        {
            return CatchExceptions(() =>
            {
                var response = CallMethodWithoutConsole(() =>
                {
                    //Read the product configuration/parameters file
                    var productConfiguration = GetProductConfigurationFromJson(productConfigurationPath);

                    var invoiceDto = GetInvoiceFromJson(jsonPath);

                    // The Chorus Pro credentials travel with the destination as AdditionalParams
                    // under the x-username and x-password keys, not in the ApiConfiguration.
                    var eDocsCredentials = new Dictionary<string, string>()
                    {
                        { "x-username", productConfiguration.ChorusProUser },
                        { "x-password", productConfiguration.ChorusProPassword }
                    };

                    var destinations = new List<DestinationDto>() {
                        new DestinationDto
                        {
                            DestinationType = FeedItemDestinationTypeDto.eDocumentsChorus,
                            AdditionalParams = eDocsCredentials
                        }
                    };

                    var apiConfiguration = GetApiConfiguration(productConfiguration);

                    var xmlMetadataFilename = "1564-55_metadata.xml";
                    var pdfInformation = File.ReadAllBytes(pdfPath);

                    ApiClient client = new ApiClient(apiConfiguration);

                    // The response carries both the created Invoice and its FeedItem. It is read
                    // after the console has been restored, so the printed lines reach the caller.
                    return client.GenerateSmartInvoice(invoiceDto, pdfInformation, xmlMetadataFilename, destinations);
                });

                // The invoice UUID is printed before the errors, so the caller receives an id even
                // when delivery errors exist.
                var invoiceId = response.Invoice.UUID;
                Console.WriteLine("-eDocsInvoiceID=\"" + invoiceId + "\"");

                // Error 
                if (response.FeedItem.ErrorsList.Count > 0)
                {
                    // Null or empty entries are dropped and the rest are joined with newlines,
                    // then quotes are escaped. For example, the errors ["A", "", "bad \"x\""]
                    // print as -InvoiceChorusMessage="A\nbad \"x\"".
                    var message = string.Join("\n", response.FeedItem.ErrorsList.Where(s => !string.IsNullOrEmpty(s))).Replace("\"", "\\\"");
                    Console.WriteLine("-InvoiceChorusMessage=\"" + message + "\"");
                }

                // The command returns 1 whenever the UUID's string form is non-empty, even when
                // delivery errors were printed above. The exit code alone therefore does not show
                // that delivery succeeded.
                if (invoiceId.ToString().Length > 0)
                {
                    return 1;
                }

                return -1;
            });
        }

        /// <summary>
        /// Fetches the whole company feed and looks up the item whose InvoiceId equals the given
        /// id.
        /// </summary>
        private static Int32 GetStatus(String productConfigurationPath, String invoiceId)
        {
            return CatchExceptions(() =>
            {
                var feedItem = CallMethodWithoutConsole(() =>
                {
                    //Read the product configuration/parameters file
                    var productConfiguration = GetProductConfigurationFromJson(productConfigurationPath);

                    var eDocsCredentials = new Dictionary<string, string>()
                    {
                        { "x-username", productConfiguration.ChorusProUser },
                        { "x-password", productConfiguration.ChorusProPassword}
                    };

                    var destinations = new List<DestinationDto>();

                    destinations.Add(
                        new DestinationDto
                        {
                            DestinationType = FeedItemDestinationTypeDto.eDocumentsChorus,
                            AdditionalParams = eDocsCredentials
                        }
                    );

                    var apiConfiguration = GetApiConfiguration(productConfiguration);

                    ApiClient client = new ApiClient(apiConfiguration);

                    var feed = client.GetCompanyFeed();

                    // The id string is parsed only while items are compared. A malformed id throws
                    // FormatException on the first item, but with an empty feed nothing is parsed
                    // and the invoice is reported as missing.
                    return feed.FirstOrDefault(f => f.InvoiceId == new Guid(invoiceId));
                });

                if (feedItem is null)
                {
                    // An id that is not found gives a French message and exit code -1.
                    Console.WriteLine($"-InvoiceChorusMessage=\"La facture '{invoiceId}' n'existe pas sur Chorus Pro.\"");
                    return -1;
                }

                // Both values are printed on one line with no separator, as
                // -InvoiceChorusStatus="X"-InvoiceEDocsStatus="Y". First() throws if the item has
                // no destinations, and that exception is reported through CatchExceptions.
                Console.WriteLine($"-InvoiceChorusStatus=\"{feedItem.Delivery.Destinations.First().Status}\"" +
                    $"-InvoiceEDocsStatus=\"{feedItem.Status.Current.ToString()}\"");

                // Error 
                if (feedItem.ErrorsList.Count > 0)
                {
                    var message = string.Join("\n", feedItem.ErrorsList.Where(s => !string.IsNullOrEmpty(s))).Replace("\"", "\\\"");
                    Console.WriteLine("-InvoiceChorusMessage=\"" + message + "\"");
                }

                // The command returns 1 whether or not an error message was printed above.
                return 1;
            });
        }

        /// <summary>
        /// Writes one status row per feed item into resultFilePath instead of printing statuses to
        /// the console.
        /// </summary>
        private static Int32 GetStatusAll(String productConfigurationPath, String resultFilePath)
        {
            return CatchExceptions(() =>
            {
                var feedItems = CallMethodWithoutConsole(() =>
                {
                    //Read the product configuration/parameters file
                    var productConfiguration = GetProductConfigurationFromJson(productConfigurationPath);
                    //Delete the product configuration file right away so it is not available when stored in subfolder 
                    File.Delete(productConfigurationPath);

                    var eDocsCredentials = new Dictionary<string, string>();
                    eDocsCredentials.Add("x-username", productConfiguration.ChorusProUser);
                    eDocsCredentials.Add("x-password", productConfiguration.ChorusProPassword);

                    var destinations = new List<DestinationDto>();

                    destinations.Add(
                        new DestinationDto
                        {
                            DestinationType = FeedItemDestinationTypeDto.eDocumentsChorus,
                            AdditionalParams = eDocsCredentials
                        }
                    );

                    var apiConfiguration = GetApiConfiguration(productConfiguration);

                    ApiClient client = new ApiClient(apiConfiguration);

                    return client.GetCompanyFeed();
                });

                stInvoiceStatus invoiceStatus;
                List<stInvoiceStatus> listInvoiceStatus = new List<stInvoiceStatus>();

                // Each item must have at least one destination, or First() throws and the whole
                // command fails with -1. Only the first error is kept, and it is not escaped
                // because JsonConvert quotes it when serializing.
                foreach (FeedItemDto fidto in feedItems)
                {
                    invoiceStatus = new stInvoiceStatus();
                    invoiceStatus.InvoiceId = fidto.InvoiceId.ToString();
                    invoiceStatus.InvoiceChorusStatus = fidto.Delivery.Destinations.First().Status.ToString();
                    invoiceStatus.InvoiceChorusMessage = fidto.ErrorsList.Count > 0 ? fidto.ErrorsList.First() : "";

                    listInvoiceStatus.Add(invoiceStatus);
                }

                // Wraps the list under an invoiceList key. An empty feed gives {"invoiceList":[]},
                // and one item gives
                // {"invoiceList":[{"InvoiceId":"…","InvoiceChorusStatus":"…","InvoiceChorusMessage":""}]}.
                string jsonInvoices = "{\"invoiceList\":" + JsonConvert.SerializeObject(listInvoiceStatus) + "}";

                // File.Create replaces any existing file at resultFilePath.
                FileStream fs = File.Create(resultFilePath);
                // UTF-8 keeps accented text in error messages. The stream is not closed if Write
                // throws.
                byte[] encodedText = new UTF8Encoding().GetBytes(jsonInvoices);
                fs.Write(encodedText, 0, encodedText.Length);
                fs.Close();

                return 1;
            });
        }

        /// <summary>
        /// Any exception from GetCompanySettings is taken to mean that no settings exist, and new
        /// ones are created. An exception from CreateNewSettings reaches CatchExceptions and yields
        /// -1. On success nothing is printed and 1 is returned.
        /// </summary>
        private static Int32 CreateSettings(String productConfigurationPath)
        {
            return CatchExceptions(() =>
            {
                //Read the product configuration/parameters file
                return CallMethodWithoutConsole(() =>
                {
                    var productConfiguration = GetProductConfigurationFromJson(productConfigurationPath);

                    var apiConfiguration = GetApiConfiguration(productConfiguration);
                    ApiClient client = new ApiClient(apiConfiguration);

                    try
                    {
                        client.GetCompanySettings();
                    }
                    catch (Exception)
                    {
                        client.CreateNewSettings();
                    }

                    return 1;
                });
            });
        }

        /// <summary>
        /// One row of the file written by GetStatusAll. Newtonsoft.Json serializes these public
        /// fields under their own names, so renaming a field changes the JSON keys the caller
        /// reads.
        /// </summary>
        private struct stInvoiceStatus
        {
            public String InvoiceId;
            public String InvoiceChorusStatus;
            public String InvoiceChorusMessage;
        }
    }
}
