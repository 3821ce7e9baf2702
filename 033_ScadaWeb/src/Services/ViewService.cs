using System.Text.Json;
using AutoMapper;
using Scada.CustomDataExt.Models;
using Scada.Web.Dto.View;
using Scada.Web.Models;

namespace Scada.Web.Services;

/// <summary>
/// Reads the view list, Views.json, and the view documents from the views directory on each call.
/// </summary>
public class ViewService(IWebContext webContext, IMapper mapper) : IViewService
{
    public const string ViewListFileName = "Views.json";

    private List<ViewMeta> LoadViews() => JsonSerializer.Deserialize<List<ViewMeta>>(
        File.ReadAllText(Path.Combine(webContext.AppDirs.ViewDir, ViewListFileName)), JsonSerializerOptions.Web);

    public IEnumerable<ViewNodeDto> GetNodes() => mapper.Map<List<ViewNodeDto>>(LoadViews());

    public SchemeConfig GetView(Guid viewId)
    {
        ViewMeta meta = LoadViews().FirstOrDefault(v => v.Id == viewId) ??
            throw new KeyNotFoundException($"View {viewId} not found.");
        return new SchemeConfig { Json = File.ReadAllText(Path.Combine(webContext.AppDirs.ViewDir, meta.FileName)) };
    }
}
