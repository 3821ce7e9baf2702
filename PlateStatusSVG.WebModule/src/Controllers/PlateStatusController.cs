/*
 * Turns a posted plate description into SVG markup, keeps that markup in the in-memory cache under
 * a fresh id for ten minutes and also writes a copy to the application folder. The client gets
 * back the id plus the centre and graphic count from the builder, then fetches the image with the
 * GET route while the cache entry lives.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Caching.Memory;
using PlateStatus;
using PlateStatus.Common;
using PlateStatusCore.SVGLogic;
using Scada.Web.Models;

namespace PlateStatusSVG.WebModule.Controllers;

[ApiController]
[Route("api/[controller]")]
[AllowAnonymous] // 按需求：无权限 Key，去除权限验证
public class PlateStatusController : ControllerBase
{
    private readonly IMemoryCache _cache;
    public PlateStatusController(IMemoryCache cache)
    {
        _cache = cache;
    }

    [HttpPost("render")]
    public ApiResult<RenderResult> Render([FromBody] PlateRenderInput input)
    {
        var builder = new PlateStatusBuilder(input);
        var svg = builder.Build();
        // Format "N" gives 32 hex digits without hyphens, used as both the cache key and the file
        // name.
        var id = Guid.NewGuid().ToString("N");
        var svg_p = builder.Build();
        System.IO.File.WriteAllText(Path.Combine(AppContext.BaseDirectory, id + ".svg"), svg_p);
        // Absolute expiry ten minutes from now; after that GetSvg answers 404.
        _cache.Set(id, svg, TimeSpan.FromMinutes(10));
        return ApiResult<RenderResult>.Success(new RenderResult { Id = id, CenterX = builder.CenterX, CenterY = builder.CenterY, Num = builder.GraphicNum });
    }

    [HttpGet("svg/{id}")]
    public IActionResult GetSvg(string id)
    {
        // Matches only ids stored by Render in this process within the last ten minutes.
        if (_cache.TryGetValue(id, out string svg))
        {
            return File(System.Text.Encoding.UTF8.GetBytes(svg), "image/svg+xml", id + ".svg");
        }
        return NotFound(ApiResult.Fail("SVG not found or expired."));
    }
}
