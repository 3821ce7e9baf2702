/*
 * Edits a paged list of data points held in a DataSourceContext, wrapping each point in a DataItem
 * that tracks whether it is new, deleted, selected or in error. Any change to the current page's
 * rows, or to one of their watched properties, runs validation again, recomputes HasErrors and
 * HasUpdate, and refreshes the three-state select-all flag. These values drive whether the delete
 * and upload commands can run. Uploading compares the page with PagedCollection.CurrentPageOrigin,
 * sends the resulting add, update and delete lists in one UpdatePageAsync call, and then reloads.
 * Changing page and closing both go through one save/discard/cancel prompt, and CSV import and
 * export use the same DataPointMap.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DrvLocalPersister.Common;
using DrvLocalPersister.Shared;
using DrvLocalPersister.View.Ext;
using DryIoc;
using FluentValidation.Results;
using KellermanSoftware.CompareNetObjects;
using Microsoft.Win32;
using MoreLinq;
using ScadaAdminPresentation.Extension;
using ScadaAdminPresentationCommon;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using QualeNia.AOP.LoadingAOP;
using QualeNia.Language;
using SelroTor.ViewModels;
using static ScadaCommCommon.ScadaClassConvertor;

namespace DrvLocalPersister.View.ViewModels
{
    public partial class LocalDataViewModel : ViewModelBase,
                                              QualeNia.Interfaces.ICloseGuard,
                                              IDisposable
    {
        #region Fields
        /// <summary>
        /// Used to load, export and save data points, and disposed together with this view model.
        /// </summary>
        private readonly DataSourceContext _context;
        /// <summary>
        /// Deep-compares an edited DataPoint with its origin copy in JudgeForDataUpdate; any
        /// difference it reports counts the row as updated.
        /// </summary>
        private readonly CompareLogic compareLogic = new CompareLogic();
        #endregion

        #region ViewProperties

        #region Core
        /// <summary>
        /// 语言字典
        /// </summary>
        public ILanguageDictionary Lang { get; }

        /// <summary>
        /// Source of CurrentPageItems and CurrentPageOrigin; the validator also holds a reference
        /// to it.
        /// </summary>
        [ObservableProperty]
        private PagedCollection<DataItem<DataPoint>> _pagedCollection;
        /// <summary>
        /// Built once in the constructor from the language dictionary and the paged collection;
        /// ValidCurrentPage runs it on each row's DataPoint.
        /// </summary>
        private DataPointValidator _validator;

        /// <summary>
        /// True when at least one non-deleted row on the page is selected; only
        /// RefreshAllSelectedState sets it, and it gates DelLineBtnCommand.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(DelLineBtnCommand))]
        private bool _anyItemsSelected;

        /// <summary>
        /// 数据类型
        /// </summary>
        public IReadOnlyList<Scada.Transport.PayloadType> SupportedDataTypes => LocalPersisterHelper.SupportedDataTypes;
        #endregion

        #region BindingProperties
        /// <summary>
        /// 当前页项目集合（便捷访问）
        /// </summary>
        public ObservableCollection<DataItem<DataPoint>> CurrentPageItems => this.PagedCollection.CurrentPageItems;
        #endregion

        /// <summary>
        /// Together with hasUpdate this forms CanUpload; ValidCurrentPage recomputes both after
        /// every edit.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(UploadBtnCommand))]
        private bool hasErrors;

        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(UploadBtnCommand))]
        private bool hasUpdate;

        /// <summary>
        /// Header checkbox state: false when no live row is selected, true when all are selected,
        /// null when only some are.
        /// </summary>
        [ObservableProperty]
        private bool? _isAllItemsSelected = false;

        //监听属性
        private static readonly string[] TargetProperties = [nameof(DataPoint.Name),
                                                            nameof(DataPoint.Default),
                                                            nameof(DataPoint.DataType),
                                                            nameof(DataPoint.Value),
                                                            nameof(DataPoint.IsActive),
                                                            nameof(DataPoint.Description),
                                                            nameof(DataPoint.LastUpdate),];
        #endregion

        #region Constructor

        /// <summary>
        /// The language dictionary is taken from the container, so the container must be set up
        /// before this view model is created.
        /// </summary>
        public LocalDataViewModel(DataSourceContext context)
        {
            _context = context;
            Lang = IOCHelper.Container.Resolve<ILanguageManager>()["LocalPersister.View"];

            // Created before the validator, because the validator takes the collection as an
            // argument.
            _pagedCollection = new PagedCollection<DataItem<DataPoint>>();
            _validator = new DataPointValidator(Lang, PagedCollection);
            // Subscribing to the page collection means every row added later gets its property
            // handlers through CollectionChanged.
            PagedCollection.CurrentPageItems.CollectionChanged += CollectionChanged;
        }

        #region Events
        /// <summary>
        /// Attaches weak property handlers to rows added to the page and detaches them from rows
        /// that leave it. Each run then validates again and refreshes the selection state.
        /// </summary>
        private void CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems is not null && e.NewItems.Count > 0)
            {
                foreach (var inpc in e.NewItems.OfType<INotifyPropertyChanged>())
                {
                    // Removing before adding keeps a row at most once in the handler list when the
                    // same row is added again.
                    TargetProperties.ForEach(x => PropertyChangedEventManager.RemoveHandler(source: inpc, OnItemPropertyChanged, x));
                    PropertyChangedEventManager.RemoveHandler(source: inpc, OnItemSelectedChanged, nameof(DataItem<DataPoint>.IsSelected));

                    TargetProperties.ForEach(x => PropertyChangedEventManager.AddHandler(source: inpc, OnItemPropertyChanged, x));
                    PropertyChangedEventManager.AddHandler(source: inpc, OnItemSelectedChanged, nameof(DataItem<DataPoint>.IsSelected));
                }
            }

            // On a Reset both lists are null, so only the validation and selection refresh below
            // run.
            if (e.OldItems is not null && e.OldItems.Count > 0)
            {
                foreach (var inpc in e.OldItems.OfType<INotifyPropertyChanged>())
                {
                    TargetProperties.ForEach(x => PropertyChangedEventManager.RemoveHandler(source: inpc, OnItemPropertyChanged, x));
                    PropertyChangedEventManager.RemoveHandler(source: inpc, OnItemSelectedChanged, nameof(DataItem<DataPoint>.IsSelected));
                }
            }

            ValidCurrentPage();
            RefreshAllSelectedState();
        }

        //监听需要验证的属性变化
        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any watched property of any row revalidates the whole page, not only the row that
            // changed.
            ValidCurrentPage();
        }

        private void OnItemSelectedChanged(object sender, PropertyChangedEventArgs e)
        {
            RefreshAllSelectedState();
        }

        partial void OnIsAllItemsSelectedChanged(bool? value)
        {
            // Null is the mixed state set by RefreshAllSelectedState and must not be pushed to
            // the rows. Only rows whose state differs are touched, so each row raises at most one
            // change, and each change runs RefreshAllSelectedState again.
            if (value is not null)
            {
                CurrentPageItems
            .Where(x => !x.IsDeleted) // 过滤未删除项
            .Where(x => x.IsSelected != value) // 只保留状态不同的项
            .ForEach(x => x.IsSelected = value.Value); // 批量更新
            }
        }

        /// <summary>
        /// Deleted rows are ignored. Example: three live rows with one selected gives Any true,
        /// all-selected false and all-unselected false, so the flag becomes null. An empty page
        /// makes both All checks true, and because all-unselected is tested first the flag is
        /// false.
        /// </summary>
        private void RefreshAllSelectedState()
        {
            AnyItemsSelected = CurrentPageItems.Where(x => !x.IsDeleted).Any(x => x.IsSelected);
            bool isAllSelected = CurrentPageItems.Where(x => !x.IsDeleted).All(x => x.IsSelected);

            bool isAllUnSelected = CurrentPageItems.Where(x => !x.IsDeleted).All(x => !x.IsSelected);
            IsAllItemsSelected = isAllUnSelected ? false : isAllSelected ? true : null;
        }

        #endregion

        #region Validate
        /// <summary>
        /// 验证页
        /// </summary>
        private bool ValidCurrentPage()
        {
            // Runs on every row, deleted ones included; errors are grouped by property name into a
            // lookup, and a valid row has its errors cleared with default.
            CurrentPageItems.ForEach(x =>
            {
                ValidationResult res = _validator.Validate(x.Value);
                if (!res.IsValid)
                {
                    var errors = res.Errors.ToLookup(err => err.PropertyName, err => err.ErrorMessage);
                    x.SetErrors(errors);
                    return;
                }
                x.SetErrors(default);
            });

            // The HasErrors and HasUpdate setters notify only when their values change, so this
            // call makes the button re-check after every validation.
            UploadBtnCommand?.NotifyCanExecuteChanged();

            // Errors on deleted rows do not block the upload; the method returns true only when no
            // live row has errors.
            HasErrors = CurrentPageItems
                .Any(x => !x.IsDeleted && x.HasErrors);

            // Computed on every validation, so an edit enables Upload at once.
            HasUpdate = JudgeForDataUpdate(out var _, out var _, out var _);

            return !HasErrors;
        }

        #endregion

        #endregion

        #region Commands

        [LoadingAttribute(30000, minDurationMilliseconds: 500)]
        [RelayCommand]
        private async Task LoadDataAsync()
        {
            // Reloads every stored point and keeps the current page number and size. The false
            // flag passed here is set to true for rows made in AddLineBtn.
            var list = (await _context.SelectAllAsync()).Select(x => new DataItem<DataPoint>(x, false));
            int page = PagedCollection.CurrentPage;
            int pageSize = PagedCollection.PageSize;

            PagedCollection.Load(list, page, pageSize);
        }

        [RelayCommand]
        private async Task<DataItem<DataPoint>> AddLineBtn()
        {
            // The new Id is the largest Id on the current page plus one, counting deleted rows;
            // for example, Ids 3 and 7 give 8, and an empty page gives 1.
            int newId = CurrentPageItems.Any() ? CurrentPageItems.Select(x => x.Value.Id).Max() + 1 : 1;
            DataItem<DataPoint> newItm = new(new DataPoint { Id = newId }, true);
            // Adding the row raises CollectionChanged, which attaches its handlers and validates
            // the page.
            CurrentPageItems.Add(newItm);
            return newItm;
        }

        /// <summary>
        /// Acts on every selected row of the current page after the user confirms.
        /// </summary>
        [RelayCommand(CanExecute = nameof(AnyItemsSelected))]
        private async Task DelLineBtn(DataItem<DataPoint> item)
        {
            bool isDel = DialogHelper.ShowConfirm(Lang["DeleteConfrim"], Lang["DeleteConfrimTitle"]);
            if (isDel)
            {
                // Saved rows are only flagged, so JudgeForDataUpdate later lists them for
                // deletion; clearing IsSelected takes them out of the selection counts.
                CurrentPageItems.Where(x => x.IsSelected).ToList().ForEach(x => { x.IsDeleted = true; x.IsSelected = false; });
                // Rows that were never stored have nothing to delete, so they are taken off the
                // page instead.
                CurrentPageItems.Where(x => x.IsNewCreated && x.IsDeleted).ToList().ForEach(x => { CurrentPageItems.Remove(x); });
                RefreshAllSelectedState();
                ValidCurrentPage();
            }
        }

        private bool CanUpload => !HasErrors && HasUpdate;
        [RelayCommand(CanExecute = nameof(CanUpload))]
        private async Task UploadBtn()
        {
            // The page is compared again at upload time so the lists match the current edits.
            var hasUpdate = JudgeForDataUpdate(out var addLst, out var updateLst, out var deleteList);
            if (hasUpdate)
            {
                // Throwing lets ConfirmProceedWithUnsavedChangesAsync tell a validation failure
                // apart from a completed save.
                if (!ValidCurrentPage()) throw new ValidCurrentPageException();
                await _context.UpdatePageAsync(addLst, updateLst, deleteList);
            }

            // Runs even when there was nothing to send, so the page always shows the stored state
            // afterwards.
            await LoadDataAsync();
        }

        [RelayCommand]
        private async Task Input()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Filter = "CSV Files (*.csv)|*.csv"
            };

            if (openFileDialog.ShowDialog() == true)
            {
                try
                {
                    // FileShare.ReadWrite allows reading a file that another program still has
                    // open for writing.
                    using var stream = new FileStream(openFileDialog.FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    using var reader = new StreamReader(stream);
                    using var csv = new CsvHelper.CsvReader(reader, CultureInfo.InvariantCulture);
                    csv.Context.RegisterClassMap<DataPointMap>();

                    // ToList reads every record first, so a malformed line throws before any row
                    // is added to the page.
                    var records = csv.GetRecords<DataPoint>().ToList();
                    foreach (var dp in records)
                    {
                        // Each record becomes a new row with an Id from AddLineBtn; the file's Id
                        // and LastUpdate are not copied, and each assignment revalidates the page.
                        DataItem<DataPoint> newLine = await AddLineBtn();
                        newLine.Value.Value = dp.Value;
                        newLine.Value.Name = dp.Name;
                        newLine.Value.Default = dp.Default;
                        newLine.Value.IsActive = dp.IsActive;
                        newLine.Value.DataType = dp.DataType;
                        newLine.Value.Description = dp.Description;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    DialogHelper.ShowInfo(Lang["InputFailedMessage"]);
                }
            }
        }

        [RelayCommand]
        private async Task Output(string outputType)
        {
            List<DataPoint> data;
            // Template export writes four fixed sample rows; any other value exports every stored
            // point, not only the current page.
            if (outputType == "Template")
            {
                data = [new DataPoint{Id=1,Name= "SystemStatusMessage"     ,DataType=Scada.Transport.PayloadType.STRING,    Value= "SystemNormal"  ,IsActive=true,Default="SystemInitializing",LastUpdate=DateTime.Now},
                new DataPoint{Id=2,Name= "TemperatureReading_C"    ,DataType=Scada.Transport.PayloadType.DOUBLE,    Value= "23.5"        ,IsActive=true,Default="20.0"             ,LastUpdate=DateTime.Now},
                new DataPoint{Id=3,Name= "DeviceMemoryUsage_KB"    ,DataType=Scada.Transport.PayloadType.INT64     ,Value= "4096"        ,IsActive=true,Default="1024"             ,LastUpdate=DateTime.Now},
                new DataPoint{Id=4,Name= "SystemPowerState"        ,DataType=Scada.Transport.PayloadType.STRING    ,Value= "true"        ,IsActive=true,Default="false"            ,LastUpdate=DateTime.Now}];
            }
            else
            {
                data = await _context.SelectAllAsync();
            }

            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Filter = "CSV Files (*.csv)|*.csv",
                FileName = $"{(outputType == "Template" ? "Template" : "DataExport")}_{DateTime.Now:yyyyMMdd_HHmmss}.csv"
            };

            if (saveFileDialog.ShowDialog() == true)
            {
                // StreamWriter overwrites a file that already exists at the chosen path.
                using var writer = new StreamWriter(saveFileDialog.FileName);
                using var csv = new CsvHelper.CsvWriter(writer, CultureInfo.InvariantCulture);
                csv.Context.RegisterClassMap<DataPointMap>();

                csv.WriteRecords(data);
                DialogHelper.ShowInfo(outputType == "Template" ? Lang["DownLoadTemplateFinishedTips"] : Lang["OutputFinishedTips"], Lang["OutputFinishedTitle"]);
            }
        }

        [RelayCommand]
        private async Task OnPageChanging(XvisualControls.Args.PageChangingEventArgs arg)
        {
            // The page change is refused when the user cancels or the save fails validation.
            arg.AllowChange = await ConfirmProceedWithUnsavedChangesAsync();
        }

        public (bool, string) CanClose()
        {
            // CanClose is synchronous, so this waits for the prompt and any save to finish before
            // it returns. The dispatcher keeps running meanwhile, since the save continues on this
            // thread; blocking it would wait forever.
            var confirm = ConfirmProceedWithUnsavedChangesAsync();
            var frame = new System.Windows.Threading.DispatcherFrame();
            confirm.ContinueWith(_ => frame.Continue = false, TaskScheduler.Default);
            System.Windows.Threading.Dispatcher.PushFrame(frame);
            // The task has already finished here, so GetResult returns at once and rethrows any
            // exception other than the validation failure caught below.
            return (confirm.GetAwaiter().GetResult(), string.Empty);
        }

        #endregion

        #region Functions
        /// <summary>
        /// Returns whether navigation or closing may go on. With no changes it returns true; Yes
        /// saves and then allows it unless validation fails; No allows it and keeps nothing; Cancel
        /// blocks it.
        /// </summary>
        private async Task<bool> ConfirmProceedWithUnsavedChangesAsync()
        {
            bool allow = true;
            var hasUpdate = JudgeForDataUpdate(out var _, out var _, out var _);
            if (hasUpdate)
            {
                bool? result = DialogHelper.ShowYesNoCancel(Lang["UnsavedChangesDetected"], Lang["SaveChangesTitle"]);
                if (result == true)
                {
                    // UploadBtn is called directly and does not check CanUpload, so its own
                    // validation check, which throws, is what guards the save.
                    try { await UploadBtn(); }
                    catch (ValidCurrentPageException) { DialogHelper.ShowInfo(Lang["ValidationFailed"], Lang["SaveFailed"]); allow = false; }
                    
                }
                else if (result == null) { allow = false; }
            }
            return allow;
        }

        /// <summary>
        /// 判断已修改数据
        /// </summary>
        /// <param name="addData">新数据</param>
        /// <param name="updateData">修改过的数据</param>
        /// <param name="deleteData">删除的数据</param>
        private bool JudgeForDataUpdate(out List<DataPoint> addData, out List<DataPoint> updateData, out List<DataPoint> deleteData)
        {
            addData = [];
            updateData = [];
            deleteData = [];
            bool hasUpdate = false;

            var newCreated = CurrentPageItems.Where(x => x.IsNewCreated && !x.IsDeleted).ToList();
            var origin = CurrentPageItems.Where(x => !x.IsDeleted && !x.IsNewCreated).ToList();

            deleteData = CurrentPageItems.Where(x => x.IsDeleted && !x.IsNewCreated).Select(x => x.Value).ToList();
            updateData = origin.Select(x => x.Value)
                                .Where(current =>
                                {
                                    // An edited row is matched to its origin copy by Id and counts
                                    // as changed only when that copy exists and differs.
                                    var originData = PagedCollection.CurrentPageOrigin.FirstOrDefault(o => o?.Value?.Id == current.Id).Value;
                                    return originData is not null && !compareLogic.Compare(current, originData).AreEqual;
                                }).ToList();
            addData = newCreated.Select(x => x.Value).ToList();

            if (addData.Count > 0 || updateData.Count > 0 || deleteData.Count > 0) hasUpdate = true;
            return hasUpdate;
        }

        public void Dispose()
        {
            // Disposing the view model also disposes the shared data source context.
            _context.Dispose();
        }

        ~LocalDataViewModel()
        {
            // The finalizer calls Dispose as well, so the context is disposed on collection when
            // Dispose was never called directly.
            Dispose();
        }
        #endregion
    }
}
