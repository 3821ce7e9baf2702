/*
 * Serves paged event log queries at GET Api/Eventlog. Query-string fields bind to
 * QueryEventLogRequest, which is passed to IWebInteraction.QueryEventAsync, and the awaited page
 * is wrapped in ApiResult.Success.
 */
using Scada.Contract.EventCenter.Dto;
using Scada.Data.Models.EventLogDomain;
using Scada.Web.Models;
using Scada.Web.Services;

namespace Scada.Web.Controllers;

[ApiController]
[Route("Api/[Controller]")]
public class EventlogController : ControllerBase
{
    private IWebInteraction _webInteraction;

    public EventlogController(IWebInteraction webInteraction)
    {
        _webInteraction = webInteraction;
    }

    [HttpGet]
    public async Task<ApiResult<PagedResult<EventLog>>> Query([FromQuery] QueryEventLogRequest request)
    {
        return ApiResult.Success(await _webInteraction.QueryEventAsync(request));
    }
}
