using System.Diagnostics.CodeAnalysis;
using Scada.Web.Models;
using ProtoBuf.Grpc;
using Scada.Data.Dto.DataQuery;

namespace Scada.Web.Controllers;

[ApiController]
[Route("Api/Query/[action]")]
[ApiExplorerSettings]
public class QueryController : ControllerBase
{
    private Contract.IQueryContract _queryService;

    public QueryController(Contract.IQueryContract queryService, Log.ILog log)
    {
        _queryService = queryService;
    }

    /// <summary>
    /// 查询趋势数据
    /// </summary>
    /// <param name="request">
    /// 查询请求对象，包含查询条件、时间范围等参数
    /// </param>
    /// <returns>
    /// <list type="table">
    /// <item>成功返回趋势数据结果</item>
    /// <item>失败返回包含错误信息的响应</item>
    /// </list>
    /// </returns>
    /// <HttpPost>POST /Api/Query/trend</HttpPost>
    /// <Body>QueryTrendRequest 查询请求对象</Body>
    [HttpPost]
    public async Task<ApiResult<QueryTrendResponse>> Trend([FromBody] QueryTrendRequest request)
    {
        return ApiResult<QueryTrendResponse>.Success(await _queryService.QueryTrend(request));
    }

    /// <summary>
    /// 查询时间序列报表数据
    /// </summary>
    /// <param name="request">
    /// 查询请求对象，包含查询条件
    /// </param>
    /// <returns>
    /// <list type="table">
    /// <item>成功返回时间序列报表数据</item>
    /// <item>失败返回包含错误信息的响应</item>
    /// </list>
    /// </returns>
    /// <HttpPost>POST /Api/Query/series</HttpPost>
    /// <Body>QuerySeriesRequest 查询请求对象</Body>
    /// <Headers>
    /// <Content-Type>application/json</Content-Type>
    /// </Headers>
    [HttpPost]
    public async Task<ApiResult<QuerySeriesResponse>> Series([FromBody] QuerySeriesRequest request)
    {
        return ApiResult<QuerySeriesResponse>.Success(await _queryService.QuerySeries(request));
    }

    /// <summary>
    /// 获取数据统计信息
    /// </summary>
    /// <param name="request">统计请求参数，包含统计类型和时间范围等条件</param>
    /// <returns>返回统计结果数据，包含各项统计指标</returns>
    /// <remarks>
    /// POST /Api/Query/stats
    /// 请求体: QueryStatisticsRequest 统计请求对象
    /// 响应体: 统计结果数据对象
    /// </remarks>
    [HttpPost]
    public async Task<ApiResult<QueryStatisticsResponse>> Stats([FromBody] QueryStatisticsRequest request)
    {
        return ApiResult<QueryStatisticsResponse>.Success(await _queryService.QueryStats(request));
    }

    /// <summary>
    /// 执行计算查询
    /// </summary>
    /// <param name="request">包含计算参数的请求对象</param>
    /// <returns>计算结果</returns>
    [HttpPost]
    public async Task<ApiResult<QueryCalculateResponse>> Calc([FromBody] QueryCalculateRequest request)
    {
        return ApiResult<QueryCalculateResponse>.Success(await _queryService.QueryCalc(request));
    }
}
