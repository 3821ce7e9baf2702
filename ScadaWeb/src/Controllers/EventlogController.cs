using Scada.Contract.EventCenter.Dto;
using Scada.Data.Models.EventLogDomain;
using Scada.Web.Models;
using Scada.Web.Services;

namespace Scada.Web.Controllers;

[ApiController]
[Route("Api/[Controller]")]
public class EventlogController : ControllerBase
{
    private IWebInteraction bu;

    public EventlogController(IWebInteraction webInteraction)
    {
        bu = webInteraction;
    }

    [HttpGet]
    public async Task<ApiResult<PagedResult<EventLog>>> Query([FromQuery] QueryEventLogRequest request)
    {
        var res = await bu.QueryEventAsync(request);
        return ApiResult.Success(res);
    }
}
