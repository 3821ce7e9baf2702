using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DocumentStorage.Documents;
using DocumentStorage.Dto;
using QualeNia.AutoRegister;
using QualeNia.AutoRegister.Attributes;
using Scada.Web.Services;
using SelroTor.Commons;
using SelroTor.Messages;
using SelroTor.Models;
using SelroTor.ViewManagers;
using SelroTor.WebView2Servers;

namespace SelroTor.ViewModels.SystemConfig;

/// <summary>
/// Edits a material list: its name here, its data in the data editor page beside its template's
/// schema. Save asks the page for the data, validates it against the schema, normalizes its value
/// types and stores it.
/// </summary>
[RegisterAsService(Lifetime.Transient)]
public partial class MaterialListEditViewModel : ViewModelBase
{
    private readonly JsonDataDocumentService dataService;
    private readonly IMessenger messenger;
    private readonly WindowManager windowManager;
    private MaterialListModel materialList;

    [ObservableProperty]
    private string _MaterialListName = "";

    public MaterialListEditViewModel(JsonDataDocumentService dataService, IMessenger messenger, WindowManager windowManager)
    {
        this.dataService = dataService;
        this.messenger = messenger;
        this.windowManager = windowManager;
        JsonSchemaHandler.WebInitEventHandler += (_, _) => InitPage();
        JsonSchemaHandler.WebSaveEventHandler += (_, json) => SaveData(json);
    }

    /// <summary>
    /// Speaks with the data editor page.
    /// </summary>
    internal WebViewJsonHandler JsonSchemaHandler { get; } = new();

    public string TemlateName => materialList?.TemlateName;

    public string TemlateDescription => materialList?.TemlateDescription;

    /// <summary>
    /// The schema of the list's template.
    /// </summary>
    public string Schema { get; private set; }

    /// <summary>
    /// True once the list is stored.
    /// </summary>
    public bool IsSaved { get; private set; }

    private bool IsNew => materialList.Guid == Guid.Empty;

    /// <summary>
    /// A list without an ID is a new one.
    /// </summary>
    public void Load(MaterialListModel list, string schema)
    {
        materialList = list;
        Schema = schema;
        MaterialListName = list.MaterialListName;
        OnPropertyChanged(nameof(TemlateName));
        OnPropertyChanged(nameof(TemlateDescription));
    }

    /// <summary>
    /// The page shows the schema and the list's data; a new list starts from the schema's defaults.
    /// </summary>
    private void InitPage()
    {
        JsonSchemaHandler.SetJsonSchemaToWeb(Schema);
        string data = materialList.GetJsonDataRemoveESC();
        if (IsNew || string.IsNullOrWhiteSpace(data))
        {
            bool error = false;
            string example = JSchemaExampleGenerator.GenerateJsonDataFromSchema(Schema, ref error);
            data = error ? "{}" : example;
        }
        JsonSchemaHandler.SetJsonDataToWeb(data);
    }

    [RelayCommand]
    private void Save()
    {
        if (string.IsNullOrWhiteSpace(MaterialListName))
        {
            windowManager.ShowMessage(this["MaterialListNameEmpty"], this["MaterialListEdit"]);
            return;
        }
        if ((IsNew || MaterialListName != materialList.MaterialListName) &&
            dataService.Exists(new JsonDataQueryDto { Name = MaterialListName.Trim(), Tag = TemlateName }))
        {
            windowManager.ShowMessage(this["MaterialListNameDuplicated"], this["MaterialListEdit"]);
            return;
        }
        JsonSchemaHandler.SaveJsonSchemaToWeb();
    }

    [RelayCommand]
    private void Cancel() => messenger.Send(new MessageCloseMaterialListEditView(true));

    private void SaveData(string json)
    {
        string error = "";
        string normalized = "";
        if (!JsonSchemaValidator.NormalizerValidate(json, Schema, ref error) ||
            !JSchemaExampleGenerator.JsonNormalizer(json, Schema, ref error, ref normalized))
        {
            windowManager.ShowMessage(this["MaterialListInvalid"] + "\n" + error, this["MaterialListEdit"]);
            return;
        }

        string name = MaterialListName.Trim();
        if (IsNew || name != materialList.MaterialListName)
        {
            try
            {
                dataService.Create(new JsonDataDto { Name = name, Tag = TemlateName, Data = normalized });
            }
            catch (System.Data.DuplicateNameException ex)
            {
                windowManager.ShowMessage(ex.Message, this["MaterialListEdit"]);
                return;
            }
            if (!IsNew)
                dataService.Delete(new JsonDataQueryDto { Name = materialList.MaterialListName, Tag = TemlateName });
        }
        else
        {
            dataService.Update(new JsonDataDto { Name = name, Tag = TemlateName, Data = normalized });
        }
        IsSaved = true;
        messenger.Send(new MessageCloseMaterialListEditView(true));
    }
}
