/*
 * Manages JSON schema documents through JsonSchemaDocumentService under api/JsonSchema. Reads come
 * by id, as the full set, as a page from PageQueryParams, or as id and name pairs. Writes insert,
 * update and delete, and a name check reports whether a schema name exists. Some actions wrap
 * results in ApiResult, while insert, update, delete, paged and exists return the value directly
 * or a plain HTTP status.
 */
using DocumentStorage.Page;
using Scada.Web.Models;
using Scada.Web.Services;

namespace Scada.Web.Controllers;

[ApiController]
[Route("api/[controller]")]
public class JsonSchemaController : ControllerBase
{
    private JsonSchemaDocumentService _service;

    public JsonSchemaController(JsonSchemaDocumentService service)
    {
        _service = service;
    }

    [HttpGet("getbyid")]
    public IActionResult GetById([FromQuery] Guid? id)
    {
        // A missing id does not fail; it switches the action to returning every document.
        if (id != null)
        {
            var document = _service.GetById(id.Value);
            // An unknown id still answers HTTP 200, with the failure carried inside the ApiResult
            // body.
            return Ok(document == null ? ApiResult.Fail("Not found.") : ApiResult.Success(document));
        }
        else
        {
            var documents = _service.GetAll();
            return Ok(ApiResult.Success(documents));
        }
    }

    /// <summary>
    /// 新增
    /// </summary>
    [HttpPost]
    public IActionResult Insert([FromBody] DocumentStorage.Documents.JsonSchemaDocument input)
    {
        _service.Insert(input);
        return Ok(input);
    }

    /// <summary>
    /// 修改
    /// </summary>
    [HttpPost("update")]
    public IActionResult Update([FromBody] DocumentStorage.Documents.JsonSchemaDocument input)
    {
        // An empty Guid is rejected with 400 before the service is called, so update always
        // targets a concrete id.
        if (input.Id == Guid.Empty)
            return BadRequest("Id is required");

        _service.Update(input);
        return Ok(input);
    }

    [HttpPost("delete")]
    public IActionResult Delete([FromBody] Guid id)
    {
        var ok = _service.Delete(id);
        // Delete reports false for a missing document, which becomes 404 rather than a Fail
        // result.
        if (!ok) return NotFound();
        return Ok("Deleted");
    }

    [HttpPost("paged")]
    public IActionResult Paged([FromBody] PageQueryParams query)
    {
        var paged = _service.GetPaged(query);
        return Ok(paged);
    }

    [HttpPost("exists")]
    public IActionResult Exists([FromBody] string name)
    {
        var exists = _service.ExistsByName(name);
        return Ok(exists);
    }

    [HttpGet("list")]
    public ApiResult<List<KeyValuePair<Guid, string>>> list(Guid? schemaId)
    {
        // Ids are the dictionary keys, so a duplicate Id among the documents makes ToDictionary
        // throw; the pairs come back in the dictionary's enumeration order.
        var schemas = _service.GetAll().ToDictionary(x => x.Id, x => x.Name).ToList();
        return ApiResult.Success(schemas);
    }
}
