// Stand-in for the document mappers of the eDocuments API client, which can't be had here: reads
// an invoice in the eDocuments JSON format with Newtonsoft.Json.
using Newtonsoft.Json;
using Sage.eDocs.Application.Model;

namespace Sage.eDocs.Application.Mappers
{
    public interface IDocumentDeserializer
    {
        object Deserialize(string content);
    }

    public class DocumentConverterFactoryDto
    {
        public IDocumentDeserializer CreateDeserializer(InvoiceDocumentFormatType format)
        {
            return new InvoiceDeserializer();
        }

        private class InvoiceDeserializer : IDocumentDeserializer
        {
            public object Deserialize(string content)
            {
                return JsonConvert.DeserializeObject<InvoiceDto>(content);
            }
        }
    }
}
