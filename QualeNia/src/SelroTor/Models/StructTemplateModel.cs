using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using CommunityToolkit.Mvvm.ComponentModel;
using Newtonsoft.Json;

namespace SelroTor.Models;

/// <summary>
/// 结构体模板: a JSON schema document with the kinds of template it serves.
/// </summary>
public partial class StructTemplateModel : ObservableObject
{
    [ObservableProperty]
    private bool _IsCheck;

    [JsonIgnore]
    [ObservableProperty]
    private int _Id;

    [ObservableProperty]
    private Guid _Guid;

    [ObservableProperty]
    private string _TemlateName;

    [ObservableProperty]
    private string _TemplateJson;

    [ObservableProperty]
    private DateTime _CreatDataTime;

    [ObservableProperty]
    private string _TemlateDescription;

    /// <summary>
    /// The kinds of template the schema serves, from the document's tags.
    /// </summary>
    public ObservableCollection<TemplateType> TemplateTypes { get; set; } = [];

    public StructTemplateModel(int id, Guid guid)
    {
        Id = id;
        Guid = guid;
        CreatDataTime = DateTime.Now;
        TemlateName = String.Empty;
        TemplateJson = String.Empty;
        TemlateDescription = String.Empty;
    }

    /// <summary>
    /// Trims surrounding quotes, unescapes and re-indents the schema; if unescaping or parsing
    /// fails, returns the trimmed text as is.
    /// </summary>
    public string GetJsonSchemaRemoveESC()
    {
        var raw = TemplateJson.Trim('"');
        try
        {
            return JsonConvert.SerializeObject(JsonConvert.DeserializeObject(Regex.Unescape(raw)), Formatting.Indented);
        }
        catch
        {
            return raw;
        }
    }
}
