/*
 * Keeps the material lists in an unfiltered list that the search filters into the grid. Each list
 * is a stored JSON data document named by the list and tagged with its template's name. Load reads
 * the schema documents and the data documents together, so every saved edit, delete or import ends
 * by calling it to rebuild both the template choices and the lists. Adding opens the edit dialog
 * with the chosen template's JSON; editing looks the template up again by the list's tag and hands
 * the dialog its schema. Delete falls back to the selected list when none is checked, and Export
 * falls back to all lists.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DocumentStorage.Documents;
using DocumentStorage.Dto;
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
/// The material lists: JSON data documents named by the list and tagged with the name of the
/// struct template whose schema they follow. They are created from a material list template,
/// edited in the data editor page, deleted, and imported from and exported to JSON files.
/// </summary>
[RegisterAsService(Lifetime.Transient)]
public partial class MaterialListManagerViewModel : ViewModelBase
{
    private const string FileFilter = "JSON (*.json)|*.json";

    private readonly JsonDataDocumentService dataService;
    private readonly JsonSchemaDocumentService schemaService;
    private readonly JsonInstrument jsonInstrument;
    private readonly WindowManager windowManager;
    /// <summary>
    /// Every list from the last Load, before the search is applied; Query filters it and Export
    /// falls back to it.
    /// </summary>
    private List<MaterialListModel> allLists = [];

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(EditCommand))]
    private MaterialListModel _SelectedList;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(AddCommand))]
    private StructTemplateModel _SelectedTemplate;

    public MaterialListManagerViewModel(JsonDataDocumentService dataService, JsonSchemaDocumentService schemaService,
        JsonInstrument jsonInstrument, WindowManager windowManager)
    {
        this.dataService = dataService;
        this.schemaService = schemaService;
        this.jsonInstrument = jsonInstrument;
        this.windowManager = windowManager;
        Search = new SearchModel { Watermark = this["SearchMaterialListName"] };
        Load();
    }

    public SearchModel Search { get; }

    public ObservableCollection<MaterialListModel> MaterialLists { get; } = [];

    /// <summary>
    /// The templates a new material list can follow.
    /// </summary>
    public ObservableCollection<StructTemplateModel> Templates { get; } = [];

    private bool HasSelectedList => SelectedList != null;

    private bool HasSelectedTemplate => SelectedTemplate != null;

    /// <summary>
    /// Only the lists shown in the grid are looked at, so a list hidden by the search is never
    /// among the targets.
    /// </summary>
    private List<MaterialListModel> Targets
    {
        get
        {
            var targets = MaterialLists.Where(l => l.IsCheck).ToList();
            if (targets.Count == 0 && SelectedList != null)
                targets.Add(SelectedList);
            return targets;
        }
    }

    private void Load()
    {
        // All templates are kept here, not only the material-list ones, so a list still gets the
        // description of a template that has lost that kind.
        var templates = schemaService.GetAll().Select(StructTemplateManagerViewModel.ToModel).ToList();
        Templates.Clear();
        // Only templates of the material-list kind are offered for new lists.
        Templates.AddRange(templates.Where(t => t.TemplateTypes.Contains(TemplateType.MaterialListType)));
        // Lists appear oldest first, and a list whose tag names no template gets an empty
        // description.
        allLists = dataService.GetAll().OrderBy(d => d.CreateTime).Select(d => new MaterialListModel(0, d.Id)
        {
            MaterialListName = d.Name,
            TemlateName = d.Tag,
            MaterialLisJson = d.Data,
            CreatDataTime = d.CreateTime,
            TemlateDescription = templates.FirstOrDefault(t => t.TemlateName == d.Tag)?.TemlateDescription ?? ""
        }).ToList();
        Query();
    }

    [RelayCommand]
    private void Query()
    {
        MaterialLists.Clear();
        // A blank search shows all lists; otherwise the name must contain the text in any case, so
        // "cab" finds "Cable A".
        MaterialLists.AddRange(allLists.Where(l => string.IsNullOrWhiteSpace(Search.SearchText) ||
            l.MaterialListName.Contains(Search.SearchText, StringComparison.OrdinalIgnoreCase)));
    }

    [RelayCommand(CanExecute = nameof(HasSelectedTemplate))]
    private void Add()
    {
        // The new list takes the template's name and description and has no stored ID yet (empty
        // Guid).
        var list = new MaterialListModel(0, Guid.Empty)
        {
            TemlateName = SelectedTemplate.TemlateName,
            TemlateDescription = SelectedTemplate.TemlateDescription
        };
        // For a new list, the template's own JSON is handed over as the schema.
        Edit(list, SelectedTemplate.TemplateJson);
    }

    [RelayCommand(CanExecute = nameof(HasSelectedList))]
    private void Edit()
    {
        // The schema is read from the store by the list's tag on each edit, so a template deleted
        // or renamed since Load is caught here.
        var template = schemaService.GetAll().FirstOrDefault(d => d.Name == SelectedList.TemlateName);
        if (template == null)
        {
            windowManager.ShowMessage(string.Format(this["TemplateNotFound"], SelectedList.TemlateName), this["MaterialLists"]);
            return;
        }
        Edit(SelectedList.Clone(), template.SchemaJson);
    }

    private void Edit(MaterialListModel list, string schema)
    {
        // ShowDialog returns the dialog's view model once it has closed, and only a saved edit
        // makes the page reload.
        var edit = windowManager.ShowDialog<MaterialListEditView, MaterialListEditViewModel>(vm => vm.Load(list, schema));
        if (edit.IsSaved)
            Load();
    }

    [RelayCommand]
    private void Delete()
    {
        var targets = Targets;
        // With nothing checked or selected, no question is asked; otherwise the count goes into
        // the confirmation, and any answer but Yes stops.
        if (targets.Count == 0 || windowManager.ShowMessage(string.Format(this["DeleteMaterialListsConfirm"], targets.Count),
            this["MaterialLists"], MessageViewType.YesNoType) != MessageViewResult.YesResult)
            return;
        foreach (var list in targets)
            dataService.Delete(new JsonDataQueryDto { Name = list.MaterialListName, Tag = list.TemlateName });
        Load();
    }

    /// <summary>
    /// A list named as a stored one of the same template replaces its data; the others are added.
    /// </summary>
    [RelayCommand]
    private void Import()
    {
        var dialog = new OpenFileDialog { Filter = FileFilter };
        // A result other than true, as on cancel, ends the import with nothing changed.
        if (dialog.ShowDialog() != true)
            return;
        var lists = jsonInstrument.ImportMaterialListFromJson(dialog.FileName);
        // One list without a name or template name rejects the whole file before anything is
        // stored, as does a null result from the importer.
        if (lists == null || lists.Any(l => string.IsNullOrWhiteSpace(l.MaterialListName) || string.IsNullOrWhiteSpace(l.TemlateName)))
        {
            windowManager.ShowMessage(this["ImportFailed"], this["MaterialLists"]);
            return;
        }
        foreach (var list in lists)
        {
            var dto = new JsonDataDto { Name = list.MaterialListName, Tag = list.TemlateName, Data = list.MaterialLisJson };
            // Exists is asked with the name, tag and data together; a match is updated and
            // anything else is inserted as a new document.
            if (dataService.Exists(dto))
                dataService.Update(dto);
            else
                dataService.Insert(new JsonDataDocument { Name = dto.Name, Tag = dto.Tag, Data = dto.Data });
        }
        Load();
        windowManager.ShowMessage(string.Format(this["ImportedCount"], lists.Count), this["MaterialLists"]);
    }

    /// <summary>
    /// Exports the checked lists, or all when none is checked.
    /// </summary>
    [RelayCommand]
    private void Export()
    {
        // Only lists shown by the current search can be checked for export.
        var lists = MaterialLists.Where(l => l.IsCheck).ToList();
        // With none checked, every loaded list is exported, including those the search hides.
        if (lists.Count == 0)
            lists = [.. allLists];
        var dialog = new SaveFileDialog { Filter = FileFilter, FileName = "MaterialLists.json" };
        if (dialog.ShowDialog() != true)
            return;
        windowManager.ShowMessage(jsonInstrument.ExportMaterialListToJson(dialog.FileName, lists) ?
            string.Format(this["ExportedCount"], lists.Count) : this["ExportFailed"], this["MaterialLists"]);
    }
}
