using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DocumentStorage.Documents;
using Microsoft.Win32;
using QualeNia.AutoRegister;
using QualeNia.AutoRegister.Attributes;
using Scada.Web.Services;
using SelroTor.Commons;
using SelroTor.Models;
using SelroTor.ViewManagers;
using SelroTor.Views.SystemConfig;
using System.Collections.ObjectModel;

namespace SelroTor.ViewModels.SystemConfig;

/// <summary>
/// The struct templates: JSON schemas kept as JSON schema documents, tagged with the kinds of
/// template they serve. They are created and edited in the schema editor page, deleted, and
/// imported from and exported to JSON files.
/// </summary>
[RegisterAsService(Lifetime.Transient)]
public partial class StructTemplateManagerViewModel : ViewModelBase
{
    private const string FileFilter = "JSON (*.json)|*.json";

    private readonly JsonSchemaDocumentService schemaService;
    private readonly JsonInstrument jsonInstrument;
    private readonly WindowManager windowManager;
    /// <summary>
    /// Every template from the last Load, before the search is applied; Query filters it and Export
    /// falls back to it.
    /// </summary>
    private List<StructTemplateModel> allTemplates = [];

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(EditCommand))]
    private StructTemplateModel _SelectedTemplate;

    public StructTemplateManagerViewModel(JsonSchemaDocumentService schemaService, JsonInstrument jsonInstrument, WindowManager windowManager)
    {
        this.schemaService = schemaService;
        this.jsonInstrument = jsonInstrument;
        this.windowManager = windowManager;
        Search = new SearchModel { Watermark = this["SearchTemplateName"] };
        Load();
    }

    public SearchModel Search { get; }

    public ObservableCollection<StructTemplateModel> Templates { get; } = [];

    private bool HasSelectedTemplate => SelectedTemplate != null;

    /// <summary>
    /// The checked templates, or the selected one when none is checked.
    /// </summary>
    private List<StructTemplateModel> Targets
    {
        get
        {
            var targets = Templates.Where(t => t.IsCheck).ToList();
            if (targets.Count == 0 && SelectedTemplate != null)
                targets.Add(SelectedTemplate);
            return targets;
        }
    }

    private void Load()
    {
        allTemplates = schemaService.GetAll().OrderBy(d => d.CreateTime).Select(ToModel).ToList();
        Query();
    }

    [RelayCommand]
    private void Query()
    {
        Templates.Clear();
        // A blank search shows all templates; otherwise the name must contain the text in any
        // case.
        Templates.AddRange(allTemplates.Where(t => string.IsNullOrWhiteSpace(Search.SearchText) ||
            t.TemlateName.Contains(Search.SearchText, StringComparison.OrdinalIgnoreCase)));
    }

    [RelayCommand]
    private void Add()
    {
        // A new template has an empty Guid and starts with only the struct kind, so the dialog's
        // Save treats it as new and inserts it.
        var edit = windowManager.ShowDialog<StructTemplateEditView, StructTemplateEditViewModel>(vm =>
            vm.Load(new StructTemplateModel(0, Guid.Empty) { TemplateTypes = [TemplateType.StructType] }));
        if (edit.IsSaved)
            Load();
    }

    [RelayCommand(CanExecute = nameof(HasSelectedTemplate))]
    private void Edit()
    {
        // The dialog only reads the selected model, and its save builds a new model, so the grid
        // keeps the old values until the reload.
        var edit = windowManager.ShowDialog<StructTemplateEditView, StructTemplateEditViewModel>(vm => vm.Load(SelectedTemplate));
        if (edit.IsSaved)
            Load();
    }

    [RelayCommand]
    private void Delete()
    {
        var targets = Targets;
        if (targets.Count == 0 || windowManager.ShowMessage(string.Format(this["DeleteTemplatesConfirm"], targets.Count),
            this["StructTemplates"], MessageViewType.YesNoType) != MessageViewResult.YesResult)
            return;
        // Templates are deleted by ID; material lists tagged with a deleted template's name stay,
        // and editing one of them then reports the template as not found.
        foreach (var template in targets)
            schemaService.Delete(template.Guid);
        Load();
    }

    /// <summary>
    /// A template named as a stored one replaces it; the others are added.
    /// </summary>
    [RelayCommand]
    private void Import()
    {
        var dialog = new OpenFileDialog { Filter = FileFilter };
        if (dialog.ShowDialog() != true)
            return;
        var templates = jsonInstrument.ImportStructTemplateFromJson(dialog.FileName);
        // Only a null result fails here; the templates in the file are stored without further
        // checks.
        if (templates == null)
        {
            windowManager.ShowMessage(this["ImportFailed"], this["StructTemplates"]);
            return;
        }
        foreach (var template in templates)
        {
            // The store is read again for each template, so when a file holds two templates of one
            // name, the first is inserted and the second updates it.
            var stored = schemaService.GetAll().FirstOrDefault(d => d.Name == template.TemlateName);
            var document = ToDocument(template);
            if (stored != null)
            {
                // Taking the stored ID makes Update replace that template.
                document.Id = stored.Id;
                schemaService.Update(document);
            }
            else
            {
                // Any ID from the file is dropped, so the template is inserted as new.
                document.Id = Guid.Empty;
                schemaService.Insert(document);
            }
        }
        Load();
        windowManager.ShowMessage(string.Format(this["ImportedCount"], templates.Count), this["StructTemplates"]);
    }

    /// <summary>
    /// Exports the checked templates, or all when none is checked.
    /// </summary>
    [RelayCommand]
    private void Export()
    {
        // Only templates shown by the current search can be checked; with none checked, every
        // loaded template is exported, hidden ones included.
        var templates = Templates.Where(t => t.IsCheck).ToList();
        if (templates.Count == 0)
            templates = [.. allTemplates];
        var dialog = new SaveFileDialog { Filter = FileFilter, FileName = "StructTemplates.json" };
        if (dialog.ShowDialog() != true)
            return;
        windowManager.ShowMessage(jsonInstrument.ExportStructTemplateToJson(dialog.FileName, templates) ?
            string.Format(this["ExportedCount"], templates.Count) : this["ExportFailed"], this["StructTemplates"]);
    }

    /// <summary>
    /// The document's tags StructType and MaterialListType give the template's kinds.
    /// </summary>
    public static StructTemplateModel ToModel(JsonSchemaDocument document)
    {
        var model = new StructTemplateModel(0, document.Id)
        {
            TemlateName = document.Name,
            TemplateJson = document.SchemaJson,
            CreatDataTime = document.CreateTime,
            TemlateDescription = document.Description ?? ""
        };
        // Tags that are not TemplateType names are skipped, so other tags on the document do not
        // stop the conversion.
        foreach (var tag in document.Tags)
        {
            if (Enum.TryParse(tag, out TemplateType templateType))
                model.TemplateTypes.Add(templateType);
        }
        return model;
    }

    /// <summary>
    /// The kinds go out as their enum names, which ToModel parses back, so a round trip keeps them.
    /// </summary>
    public static JsonSchemaDocument ToDocument(StructTemplateModel model) => new()
    {
        Id = model.Guid,
        Name = model.TemlateName,
        SchemaJson = model.TemplateJson,
        Description = model.TemlateDescription,
        Tags = model.TemplateTypes.Select(t => t.ToString()).ToList()
    };
}
