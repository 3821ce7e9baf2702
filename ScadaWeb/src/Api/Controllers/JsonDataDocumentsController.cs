/*
 * Exposes JSON data documents over HTTP under api/JsonData. GET routes read one item, a list
 * filtered by name and tag, or an existence flag; POST routes add, update and delete. Each action
 * passes its bound DTO or query values straight to JsonDataDocumentService and wraps the outcome
 * in ApiResult.Success. Exceptions from the service are not caught here, so they leave the action
 * unhandled.
 */
using DocumentStorage.Dto;
using Scada.Web.Models;
using Scada.Web.Services;

namespace Scada.Web.Api.Controllers;

[ApiController]
[Route("api/JsonData")]
public class JsonDataDocumentsController : ControllerBase
{
    private readonly JsonDataDocumentService _service;

    public JsonDataDocumentsController(JsonDataDocumentService service)
    {
        _service = service;
    }

    [HttpGet("item")]
    public ApiResult<JsonDataDto> Get([FromQuery] JsonDataQueryDto dto)
    {
        return ApiResult.Success(_service.Get(dto));
    }

    [HttpGet("list")]
    public ApiResult<List<JsonDataDto>> GetList([FromQuery] string name, [FromQuery] string tag)
    {
        return ApiResult.Success(_service.GetList(name, tag));
    }

    [HttpGet("exists")]
    public ApiResult<bool> Exists([FromQuery] JsonDataQueryDto dto)
    {
        return ApiResult.Success(_service.Exists(dto));
    }

    [HttpPost("add")]
    public ApiResult Create([FromBody] JsonDataDto dto)
    {
        // Create, update and delete carry no data back, so success only means the service call
        // returned without throwing.
        _service.Create(dto);
        return ApiResult.Success();
    }

    [HttpPost("update")]
    public ApiResult Update([FromBody] JsonDataDto dto)
    {
        _service.Update(dto);
        return ApiResult.Success();
    }

    [HttpPost("delete")]
    public ApiResult Delete([FromBody] JsonDataQueryDto dto)
    {
        _service.Delete(dto);
        return ApiResult.Success();
    }
}
