using System.Text.Json;
using Scada.Web.Plugins;

namespace Scada.Web.Plugins.PlgScheme.Code;

/// <summary>
/// A scheme view kept as a JSON document; its channels are the cnlNum numbers found anywhere in
/// the document.
/// </summary>
public class NewSchemeView : BaseView
{
    public override void LoadView(Stream stream)
    {
        using JsonDocument document = JsonDocument.Parse(stream);
        FindCnlNums(document.RootElement);
    }

    private void FindCnlNums(JsonElement element)
    {
        if (element.ValueKind == JsonValueKind.Object)
        {
            foreach (JsonProperty property in element.EnumerateObject())
            {
                if (property.NameEquals("cnlNum") && property.Value.ValueKind == JsonValueKind.Number &&
                    property.Value.TryGetInt32(out int cnlNum))
                    AddCnlNum(cnlNum);
                else
                    FindCnlNums(property.Value);
            }
        }
        else if (element.ValueKind == JsonValueKind.Array)
        {
            foreach (JsonElement item in element.EnumerateArray())
                FindCnlNums(item);
        }
    }
}
