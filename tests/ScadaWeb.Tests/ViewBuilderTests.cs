/*
 * Checks ViewBuilder, which reads a view list file and the per-view scheme files. The constructor
 * writes a list of three views, A and C at the top and B under A, into a temporary folder, and
 * Dispose deletes that folder; xUnit builds a new instance per test, so each test gets its own
 * folder. BuildTree is checked for how it leaves out a view and GetView for returning a view's
 * saved scheme.
 */
using System.Text.Json;
using Scada.Web.Plugins.PlgScheme.Code;
using Scada.Web.Services.Shared;

namespace ScadaWeb.Tests;

/// <summary>
/// The view reader the web and the IDE's scheme editor share.
/// </summary>
public class ViewBuilderTests : IDisposable
{
    /// <summary>
    /// Static, so every test instance shares the same three ids, while each test writes its own
    /// list file.
    /// </summary>
    private static readonly Guid A = Guid.NewGuid(), B = Guid.NewGuid(), C = Guid.NewGuid();
    private readonly string dir = Directory.CreateTempSubdirectory().FullName;
    private readonly ViewBuilder builder = new();
    private string ConfigFile => Path.Combine(dir, ViewBuilder.ViewListFileName);

    public ViewBuilderTests()
    {
        File.WriteAllText(ConfigFile, JsonSerializer.Serialize(new object[]
        {
            new { id = A, name = "A", parentId = (Guid?)null, fileName = "A.json" },
            new { id = B, name = "B", parentId = (Guid?)A, fileName = "B.json" },
            new { id = C, name = "C", parentId = (Guid?)null, fileName = "C.json" }
        }));
    }

    public void Dispose() => Directory.Delete(dir, true);

    [Fact]
    public void BuildTree_LeavesOutTheEditedView()
    {
        var tree = builder.BuildTree(ConfigFile, C);
        // With C left out only A remains at the top, with B as its child.
        Assert.Equal(["A"], tree.Select(x => x.Title));
        Assert.Equal(B, Assert.Single(tree[0].Children).ViewId);

        // When A is left out, its child B is moved to the top level, ahead of C.
        tree = builder.BuildTree(ConfigFile, A);
        Assert.Equal(["B", "C"], tree.Select(x => x.Title));
    }

    [Fact]
    public void GetView_GivesTheSchemeTheEditorSaved()
    {
        // The editor writes the page's scheme as compact JSON with the view id at its root.
        File.WriteAllText(Path.Combine(dir, "B.json"), $"{{\"id\":\"{B}\",\"components\":[{{\"type\":\"text\",\"cnlNum\":102}}]}}");

        var view = new NewSchemeView();
        // The JSON returned by GetView is fed to the scheme view as a stream, the same way a
        // loaded file would be.
        view.LoadView(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(builder.GetView(B, dir).Json)));
        Assert.Equal([102], view.CnlNumList);
        // An id missing from the view list raises KeyNotFoundException rather than returning null.
        Assert.Throws<KeyNotFoundException>(() => builder.GetView(Guid.NewGuid(), dir));
    }
}
