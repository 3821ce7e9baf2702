using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using QualeNia.AutoRegister;
using QualeNia.AutoRegister.Attributes;
using Scada.Web.Services;
using SelroTor.Messages;
using SelroTor.Models;
using SelroTor.ViewManagers;
using SelroTor.WebView2Servers;

namespace SelroTor.ViewModels.SystemConfig;

/// <summary>
/// Edits a struct template: its name, description and kinds here, its JSON schema in the schema
/// editor page. Save asks the page for the schema, checks it is a valid JSON schema and stores the
/// template.
/// </summary>
[RegisterAsService(Lifetime.Transient)]
public partial class StructTemplateEditViewModel : ViewModelBase
{
    /// <summary>
    /// The schema a new template starts with.
    /// </summary>
    private const string NewSchema = "{\n  \"type\": \"object\",\n  \"properties\": {}\n}";

    private readonly JsonSchemaDocumentService schemaService;
    private readonly IMessenger messenger;
    private readonly WindowManager windowManager;
    private StructTemplateModel template;

    [ObservableProperty]
    private string _TemlateName = "";

    [ObservableProperty]
    private string _TemlateDescription = "";

    [ObservableProperty]
    private bool _IsStructType;

    [ObservableProperty]
    private bool _IsMaterialListType;

    public StructTemplateEditViewModel(JsonSchemaDocumentService schemaService, IMessenger messenger, WindowManager windowManager)
    {
        this.schemaService = schemaService;
        this.messenger = messenger;
        this.windowManager = windowManager;
        JsonSchemaHandler.WebInitEventHandler += (_, _) => JsonSchemaHandler.SetJsonSchemaToWeb(Schema);
        JsonSchemaHandler.WebSaveEventHandler += (_, json) => SaveSchema(json);
    }

    /// <summary>
    /// Speaks with the schema editor page.
    /// </summary>
    internal WebViewJsonHandler JsonSchemaHandler { get; } = new();

    /// <summary>
    /// True once the template is stored.
    /// </summary>
    public bool IsSaved { get; private set; }

    private bool IsNew => template.Guid == Guid.Empty;

    private string Schema => string.IsNullOrWhiteSpace(template.TemplateJson) ? NewSchema : template.GetJsonSchemaRemoveESC();

    /// <summary>
    /// A template without an ID is a new one.
    /// </summary>
    public void Load(StructTemplateModel model)
    {
        template = model;
        TemlateName = model.TemlateName;
        TemlateDescription = model.TemlateDescription;
        IsStructType = model.TemplateTypes.Contains(TemplateType.StructType);
        IsMaterialListType = model.TemplateTypes.Contains(TemplateType.MaterialListType);
    }

    /// <summary>
    /// The name must be given and not be another template's; the page then sends its schema.
    /// </summary>
    [RelayCommand]
    private void Save()
    {
        if (string.IsNullOrWhiteSpace(TemlateName))
        {
            windowManager.ShowMessage(this["TemplateNameEmpty"], this["StructTemplateEdit"]);
            return;
        }
        if ((IsNew || TemlateName != template.TemlateName) && schemaService.ExistsByName(TemlateName))
        {
            windowManager.ShowMessage(this["TemplateNameDuplicated"], this["StructTemplateEdit"]);
            return;
        }
        if (!IsStructType && !IsMaterialListType)
        {
            windowManager.ShowMessage(this["TemplateTypeEmpty"], this["StructTemplateEdit"]);
            return;
        }
        JsonSchemaHandler.SaveJsonSchemaToWeb();
    }

    [RelayCommand]
    private void Preview() => JsonSchemaHandler.PreviewJsonSchemaToWeb();

    [RelayCommand]
    private void Cancel() => messenger.Send(new MessageCloseStructTemplateEditView(true));

    private void SaveSchema(string json)
    {
        try
        {
            NJsonSchema.JsonSchema.FromJsonAsync(json).GetAwaiter().GetResult();
        }
        catch (Exception ex)
        {
            windowManager.ShowMessage(this["SchemaInvalid"] + "\n" + ex.Message, this["StructTemplateEdit"]);
            return;
        }

        var model = new StructTemplateModel(0, template.Guid)
        {
            TemlateName = TemlateName.Trim(),
            TemlateDescription = TemlateDescription,
            TemplateJson = json
        };
        if (IsStructType)
            model.TemplateTypes.Add(TemplateType.StructType);
        if (IsMaterialListType)
            model.TemplateTypes.Add(TemplateType.MaterialListType);

        var document = StructTemplateManagerViewModel.ToDocument(model);
        if (IsNew)
            schemaService.Insert(document);
        else
            schemaService.Update(document);
        IsSaved = true;
        messenger.Send(new MessageCloseStructTemplateEditView(true));
    }
}
