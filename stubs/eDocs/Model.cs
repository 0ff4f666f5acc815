// Stand-in for the data transfer objects of the eDocuments API client, which can't be had here:
// only the types and members that the invoicing program uses, plus what the stand-in client
// stores with them.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace Sage.eDocs.Application.Model
{
    public enum InvoiceDocumentFormatType
    {
        SageEDocumentsFormat
    }

    public class InvoiceDto
    {
        /// <summary>
        /// Given by the service when the invoice is sent.
        /// </summary>
        public Guid UUID { get; set; }

        /// <summary>
        /// The rest of the invoice as it was read, kept so that it is stored as sent.
        /// </summary>
        [JsonExtensionData]
        public IDictionary<string, JToken> Content { get; set; }
    }

    public enum FeedItemDestinationTypeDto
    {
        eDocumentsChorus
    }

    public class DestinationDto
    {
        public FeedItemDestinationTypeDto DestinationType { get; set; }

        public Dictionary<string, string> AdditionalParams { get; set; }
    }

    public enum FeedItemDeliveryStatusDto
    {
        Accepted,
        Rejected
    }

    public class FeedItemDestinationDto
    {
        public FeedItemDestinationTypeDto DestinationType { get; set; }

        public FeedItemDeliveryStatusDto Status { get; set; }
    }

    public class FeedItemDeliveryDto
    {
        public List<FeedItemDestinationDto> Destinations { get; set; } = new List<FeedItemDestinationDto>();
    }

    public enum FeedItemStatusTypeDto
    {
        Sent,
        Error
    }

    public class FeedItemStatusDto
    {
        public FeedItemStatusTypeDto Current { get; set; }
    }

    public class FeedItemDto
    {
        public Guid InvoiceId { get; set; }

        public FeedItemStatusDto Status { get; set; } = new FeedItemStatusDto();

        public FeedItemDeliveryDto Delivery { get; set; } = new FeedItemDeliveryDto();

        public List<string> ErrorsList { get; set; } = new List<string>();
    }

    public class CompanySettingsDto
    {
        public Guid OrganisationId { get; set; }

        public Guid CompanyId { get; set; }

        public string ProductName { get; set; }
    }
}
