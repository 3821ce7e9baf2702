using Scada.Web.Dto.View;
using Scada.Web.Models;

namespace Scada.Web.Services;

/// <summary>
/// The project's views: their tree and their documents.
/// </summary>
public interface IViewService
{
    IEnumerable<ViewNodeDto> GetNodes();
    SchemeConfig GetView(Guid viewId);
}
