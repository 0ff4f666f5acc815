// Stand-in for the eDocuments API client and the web service it talks to, neither of which can be
// had here. It keeps each company's data in files under the folder that ApiConfiguration.ApiUrl
// names (a folder path or a file: URI), one folder per OrganisationId and CompanyId:
//   settings.json              the company's settings
//   invoices/<uuid>.json|.pdf  each invoice as sent, with its PDF
//   feed.json                  the company's feed items
using Newtonsoft.Json;
using Sage.AuthService.Client.Library.Common.Interfaces;
using Sage.eDocs.Application.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Sage.eDocs.ApiClient
{
    public class ApiConfiguration
    {
        public string ApiUrl { get; set; }
        public string AuthUrl { get; set; }
        public string TokenUrl { get; set; }
        public string CommonComponentVersion { get; set; }
        public Guid OrganisationId { get; set; }
        public Guid CompanyId { get; set; }
        public string ProductName { get; set; }
        public IKeyStorage KeyStorage { get; set; }
        public int TimeOut { get; set; }
    }

    public class CreateSmartInvoiceResponse
    {
        public InvoiceDto Invoice { get; set; }
        public FeedItemDto FeedItem { get; set; }
    }

    public class ApiClient
    {
        private static readonly string[] ChorusCredentials = { "x-username", "x-password" };

        private readonly ApiConfiguration configuration;
        private readonly string companyFolder;

        public ApiClient(ApiConfiguration configuration)
        {
            this.configuration = configuration;
            string root = Uri.TryCreate(configuration.ApiUrl, UriKind.Absolute, out Uri uri) && uri.IsFile ? uri.LocalPath : configuration.ApiUrl;
            companyFolder = Path.Combine(root, configuration.OrganisationId.ToString(), configuration.CompanyId.ToString());
        }

        private string SettingsPath => Path.Combine(companyFolder, "settings.json");
        private string FeedPath => Path.Combine(companyFolder, "feed.json");

        /// <summary>
        /// Every request is signed with the key from KeyStorage; the service refuses an unsigned one.
        /// </summary>
        private void SignIn()
        {
            if (string.IsNullOrEmpty(configuration.KeyStorage?.ReadKey()))
            {
                throw new UnauthorizedAccessException("The request was refused: no signing key.");
            }
        }

        public CompanySettingsDto GetCompanySettings()
        {
            SignIn();
            if (!File.Exists(SettingsPath))
            {
                throw new InvalidOperationException("The company has no settings.");
            }
            return JsonConvert.DeserializeObject<CompanySettingsDto>(File.ReadAllText(SettingsPath));
        }

        public CompanySettingsDto CreateNewSettings()
        {
            SignIn();
            var settings = new CompanySettingsDto
            {
                OrganisationId = configuration.OrganisationId,
                CompanyId = configuration.CompanyId,
                ProductName = configuration.ProductName
            };
            Directory.CreateDirectory(companyFolder);
            File.WriteAllText(SettingsPath, JsonConvert.SerializeObject(settings));
            return settings;
        }

        public List<FeedItemDto> GetCompanyFeed()
        {
            SignIn();
            return File.Exists(FeedPath)
                ? JsonConvert.DeserializeObject<List<FeedItemDto>>(File.ReadAllText(FeedPath))
                : new List<FeedItemDto>();
        }

        /// <summary>
        /// Stores the invoice with its PDF under a new UUID and records its feed item, with one
        /// delivery per destination. The stand-in keeps no XML metadata, so metadataFileName is unused.
        /// </summary>
        public CreateSmartInvoiceResponse GenerateSmartInvoice(InvoiceDto invoice, byte[] pdf, string metadataFileName, List<DestinationDto> destinations)
        {
            GetCompanySettings();

            invoice.UUID = Guid.NewGuid();
            string invoices = Path.Combine(companyFolder, "invoices");
            Directory.CreateDirectory(invoices);
            File.WriteAllText(Path.Combine(invoices, invoice.UUID + ".json"), JsonConvert.SerializeObject(invoice));
            File.WriteAllBytes(Path.Combine(invoices, invoice.UUID + ".pdf"), pdf);

            var feedItem = new FeedItemDto { InvoiceId = invoice.UUID };
            foreach (DestinationDto destination in destinations)
            {
                var missing = ChorusCredentials.Where(k => destination.AdditionalParams == null
                    || !destination.AdditionalParams.TryGetValue(k, out string value) || string.IsNullOrEmpty(value)).ToList();
                if (missing.Count > 0)
                {
                    feedItem.ErrorsList.Add("Chorus Pro delivery rejected: missing " + string.Join(", ", missing));
                }
                feedItem.Delivery.Destinations.Add(new FeedItemDestinationDto
                {
                    DestinationType = destination.DestinationType,
                    Status = missing.Count == 0 ? FeedItemDeliveryStatusDto.Accepted : FeedItemDeliveryStatusDto.Rejected
                });
            }
            feedItem.Status.Current = feedItem.ErrorsList.Count == 0 ? FeedItemStatusTypeDto.Sent : FeedItemStatusTypeDto.Error;

            var feed = GetCompanyFeed();
            feed.Add(feedItem);
            File.WriteAllText(FeedPath, JsonConvert.SerializeObject(feed));

            return new CreateSmartInvoiceResponse { Invoice = invoice, FeedItem = feedItem };
        }
    }
}
