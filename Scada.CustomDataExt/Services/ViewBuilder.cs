using System.Text.Json;
using Scada.CustomDataExt.Models;
using Scada.Web.Dto.View;
using Scada.Web.Models;

namespace Scada.Web.Services.Shared
{
    /// <summary>
    /// Reads a project's views: the view list Views.json and each view's scheme document beside it in
    /// the views directory. The web back end and the admin IDE's scheme editor both read through it.
    /// </summary>
    public class ViewBuilder
    {
        public const string ViewListFileName = "Views.json";

        public List<ViewMeta> LoadViews(string configFile) =>
            JsonSerializer.Deserialize<List<ViewMeta>>(File.ReadAllText(configFile), JsonSerializerOptions.Web);

        /// <summary>
        /// The view tree without the view being edited: its sub-views take its place under its parent.
        /// </summary>
        public List<ViewTreeNode> BuildTree(string configFile, Guid viewId)
        {
            List<ViewMeta> views = LoadViews(configFile);
            return GetChildren(views, null, viewId);
        }

        private static List<ViewTreeNode> GetChildren(List<ViewMeta> views, Guid? parentId, Guid viewId) =>
            views.Where(v => v.ParentId == parentId)
                .SelectMany(v => v.Id == viewId
                    ? GetChildren(views, v.Id, viewId)
                    : [new ViewTreeNode { ViewId = v.Id, Title = v.Name, Children = GetChildren(views, v.Id, viewId) }])
                .ToList();

        /// <summary>
        /// The scheme document of the view listed in the directory's Views.json.
        /// </summary>
        public SchemeConfig GetView(Guid viewId, string viewDir)
        {
            ViewMeta meta = LoadViews(Path.Combine(viewDir, ViewListFileName)).FirstOrDefault(v => v.Id == viewId) ??
                throw new KeyNotFoundException($"View {viewId} not found.");
            return new SchemeConfig { Json = File.ReadAllText(Path.Combine(viewDir, meta.FileName)) };
        }
    }
}
