/*
 * Exposes the generic repository for JsonSchemaDocument as a service, adding no members of its
 * own.
 */
using DocumentStorage;
using DocumentStorage.Documents;
using DocumentStorage.Repository;

namespace Scada.Web.Services;

public class JsonSchemaDocumentService : GenericDocumentRepository<JsonSchemaDocument>
{
    public JsonSchemaDocumentService(DocumentContext context) : base(context)
    {
    }
}
