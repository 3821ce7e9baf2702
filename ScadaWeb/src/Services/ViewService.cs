using AutoMapper;
using Scada.CustomDataExt.Models;
using Scada.Web.Dto.View;
using Scada.Web.Models;
using Scada.Web.Services.Shared;

namespace Scada.Web.Services;

/// <summary>
/// Reads the view list, Views.json, and the view documents from the views directory on each call,
/// through the reader the admin IDE's scheme editor shares.
/// </summary>
public class ViewService(IWebContext webContext, IMapper mapper) : IViewService
{
    public const string ViewListFileName = ViewBuilder.ViewListFileName;

    private readonly ViewBuilder viewBuilder = new();

    private List<ViewMeta> LoadViews() => viewBuilder.LoadViews(Path.Combine(webContext.AppDirs.ViewDir, ViewListFileName));

    public IEnumerable<ViewNodeDto> GetNodes() => mapper.Map<List<ViewNodeDto>>(LoadViews());

    public SchemeConfig GetView(Guid viewId) => viewBuilder.GetView(viewId, webContext.AppDirs.ViewDir);
}
