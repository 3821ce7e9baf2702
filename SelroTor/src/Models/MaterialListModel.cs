/*
 * Holds one material list record as observable properties for binding, with its JSON text also
 * feeding a short one-line preview. Setting MaterialLisJson recomputes Overview, so every path
 * that assigns it (the constructor, Clone, Copy) refreshes the preview. Clone builds a new
 * instance, Copy writes this record's values into an existing one, and GetJsonDataRemoveESC turns
 * the stored text into indented JSON for display.
 */
using System.Text.Json;
using System.Text.RegularExpressions;
using CommunityToolkit.Mvvm.ComponentModel;
using Newtonsoft.Json;

namespace SelroTor.Models;

/// <summary>
/// 物料清单
/// </summary>
public partial class MaterialListModel : ObservableObject
{
    [ObservableProperty]
    private bool _IsCheck;
    
    [JsonIgnore]
    [ObservableProperty]
    private int _Id;

    [ObservableProperty]
    private Guid _Guid;

    /// <summary>
    /// Read-only text form of Guid, left out of JSON like Id.
    /// </summary>
    [JsonIgnore]
    public string GuId
    {
        get { return Guid.ToString(); }
    }
    [ObservableProperty]
    private string _TemlateName;
    [ObservableProperty]
    private string _MaterialListName;
    [ObservableProperty]
    private DateTime _CreatDataTime;
    private string _MaterialLisJson;
    public string MaterialLisJson
    {
        get => _MaterialLisJson;
        set
        {
            SetProperty(ref _MaterialLisJson, value);
            // An empty or null value leaves the previous Overview in place. For a 150-character
            // text the preview is its first 99 characters with CR and LF removed; a text of
            // exactly 100 characters is kept whole.
            if (!string.IsNullOrEmpty(MaterialLisJson))
            {
                Overview = MaterialLisJson.Length > 100
                    ? MaterialLisJson?.Substring(0, 99).Replace("\r", "").Replace("\n", "")
                    : MaterialLisJson.Replace("\r", "").Replace("\n", "");
            }
        }
    }
    private string _Overview;
    [JsonIgnore]
    public string Overview
    {
        get => _Overview;
        set => SetProperty(ref _Overview, value);
    }

    [ObservableProperty]
    private string _TemlateDescription;


    /// <summary>
    /// The constructor first sets CreatDataTime to now and empty strings, and the initializer then
    /// overwrites them; IsCheck is not copied and stays false.
    /// </summary>
    public MaterialListModel Clone()
    {
        return new MaterialListModel(this.Id ,this.Guid)
        {
            Id = this.Id,
            Guid = this.Guid,
            TemlateName = this.TemlateName,
            MaterialListName = this.MaterialListName,
            CreatDataTime = this.CreatDataTime,
            MaterialLisJson = this.MaterialLisJson,
            TemlateDescription = this.TemlateDescription,
        };
    }

    /// <summary>
    /// Id and IsCheck of the target are left unchanged.
    /// </summary>
    public void Copy(MaterialListModel materialList)
    {
        materialList.Guid = Guid;
        materialList.TemlateName = this.TemlateName;
        materialList.MaterialListName = this.MaterialListName;
        materialList.CreatDataTime = this.CreatDataTime;
        materialList.MaterialLisJson = this.MaterialLisJson;
        materialList.TemlateDescription = this.TemlateDescription;

    }
    
    public MaterialListModel(int id,Guid guid)
    {
        Id = id;
        Guid = guid;
        CreatDataTime = DateTime.Now;
        TemlateName=String.Empty;
        MaterialListName = String.Empty;
        MaterialLisJson = String.Empty;
        TemlateDescription = String.Empty;
    }
    

    /// <summary>
    /// Strips surrounding quotes, then Regex.Unescape turns sequences like \" into plain quotes so
    /// the text can be parsed and re-indented; if unescaping or parsing throws, the quote-trimmed
    /// text is returned as is.
    /// </summary>
    public string GetJsonDataRemoveESC()
    {
        var raw = MaterialLisJson.Trim('"');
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
