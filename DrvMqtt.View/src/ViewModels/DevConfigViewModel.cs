/*
 * Backs an MQTT device configuration window. Init creates MqttConfigService for one comm line and
 * device, loads the connection options and the publish and subscribe topic configs, and builds one
 * TopicView per topic inside the PubTopics and SubTopics panels. The panels' children are the only
 * record of the current topics, so validation, saving, deletion and Dispose all walk them. Each
 * topic view model gets a unique Id and shares one template collection, and its delete and change
 * events feed back here to update the panels and the CanSave flag that gates SaveCommand. Save
 * validates first and only then writes the line config and the topic lists back through the
 * service.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DocumentStorage.Documents;
using DryIoc;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using QualeNia.Services;
using XvisualControls.Helper;
using SelroTor.Models;
using SelroTor.ViewModels;
using TopicView = Scada.Comm.Drivers.DrvMqtt.View.Views.TopicView;
using Scada.Comm.Drivers.DrvMqtt.View.Messages;
using Scada.Comm.Drivers.DrvMqtt.View.Models;
using Scada.Comm.Drivers.DrvMqtt.View.Servers;
using QualeNia.Language;
using Scada.Web.Services;

namespace Scada.Comm.Drivers.DrvMqtt.View.ViewModels
{
    public partial class DevConfigViewModel : ViewModelBase, IDisposable
    {
        /// <summary>
        /// Created in Init from the application directories, comm line number and device number; it
        /// stays null until Init runs, so Save depends on Init having been called.
        /// </summary>
        private MqttConfigService _MqttConfigService;

        /// <summary>
        /// 视图ID，用于区分各个子视图的唯一标志
        /// </summary>
        private int _Id = 0;

        /// <summary>
        /// Filled in InitJsonStructTemplate from JsonSchemaDocumentService; each entry is turned
        /// into one StructTemplateModel.
        /// </summary>
        private List<JsonSchemaDocument> _JsonSchemaDocuments;
        /// <summary>
        /// Set at the end of Init by formatting the "this" language entry with the device number.
        /// </summary>
        [ObservableProperty]
        private string _Title;
        /// <summary>
        /// Replaced by InitTopics with the stored line config; any property change on it marks the
        /// form as changed through UpdateTopicLine.
        /// </summary>
        [ObservableProperty]
        private MQTTConnectionOptionsVm _MQTTConnectionOptionsVm;
        /// <summary>
        /// Each child is expected to be a TopicView whose DataContext is a PubTopicViewModel;
        /// children of any other kind are skipped by every loop in this class.
        /// </summary>
        [ObservableProperty]
        private StackPanel _PubTopics;

        /// <summary>
        /// Same layout as PubTopics, but holding SubTopicViewModel contexts.
        /// </summary>
        [ObservableProperty]
        private StackPanel _SubTopics;
        /// <summary>
        /// One instance is handed by reference to every topic view model; InitJsonStructTemplate
        /// clears and refills it instead of replacing it, so topic view models already holding it
        /// see the new contents.
        /// </summary>
        private ObservableCollection<StructTemplateModel> _StructTemplateModels = new ObservableCollection<StructTemplateModel>();

        [ObservableProperty]
        private ILanguageDictionary _LanguageManager;
        
        [ObservableProperty]
        private ILanguageDictionary _LangMqttView;

        /// <summary>
        /// Goes true on any edit, add or delete and false after a successful save; the attribute
        /// makes SaveCommand re-check CanExecute whenever it changes.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
        private bool _CanSave;

        /// <summary>
        /// The panels are created here rather than in Init, so they exist before the view binds to
        /// them and before any command runs.
        /// </summary>
        public DevConfigViewModel()
        {
            PubTopics = new StackPanel();
            SubTopics = new StackPanel();
            LanguageManager = IOCHelper.Container.Resolve<ILanguageManager>()["SelroTor"];
            LangMqttView = IOCHelper.Container.Resolve<ILanguageManager>()["SelroTor.MqttView"];
        }
        /// <summary>
        /// 获取子视图唯一ID
        /// </summary>
        public int Id => _Id++;

        #region Command
        /// <summary>
        /// The new topic's CmdNum is taken from its Id. After a load of two topics, for example,
        /// Ids 0 and 1 are used, so this call gets Id 2 and CmdNum 2. vm.Id is read back from the
        /// view model and does not advance the counter again.
        /// </summary>
        [RelayCommand]
        private void AddPubTopic()
        {
            var view = new TopicView();
            var vm = new PubTopicViewModel();
            vm.Id = Id;
            vm.LanguageManager = LanguageManager;
            vm.LangMqttView = LangMqttView;
            vm.ConfigVm = new PubConfigVm();
            vm.ConfigVm.CmdNum = vm.Id;
            vm.StructTemplateModels=_StructTemplateModels;
            // All inputs are assigned before vm.Init(), so Init runs with the Id, language
            // dictionaries, config and shared templates already in place.
            vm.Init();
            AddEventPubTopic(vm);
            view.DataContext = vm;
            PubTopics.Children.Add(view);
            // UpdateMoreTopicState runs after the add so that every topic, the new one included,
            // gets an IsMoreTopic flag that fits the new total.
            CanSave = true;
            UpdateMoreTopicState();
        }

        /// <summary>
        /// Mirrors AddPubTopic for a subscription, except that no command number is assigned to the
        /// new SubConfigVm.
        /// </summary>
        [RelayCommand]
        private void AddSubTopic()
        {
            var view = new TopicView();
            var vm = new SubTopicViewModel();
            vm.Id = Id;
            vm.LanguageManager = LanguageManager;
            vm.LangMqttView = LangMqttView;
            vm.StructTemplateModels = _StructTemplateModels;
            vm.ConfigVm = new SubConfigVm();
            vm.Init();
            AddEventSubTopic(vm);
            view.DataContext = vm;
            SubTopics.Children.Add(view);
            CanSave = true;
            UpdateMoreTopicState();
        }

        /// <summary>
        /// SaveCommand can run only while CanSave is true. When VerifyData fails it has already
        /// shown its message and nothing is written, so CanSave stays true.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanSave))]
        private void Save()
        {
            if (!VerifyData())
            {
                return;
            }

            SaveConfig();
        }

        [RelayCommand]
        private void Cancel()
        {
            // Nothing is written; edits made since the last save are dropped along with the view.
            WeakReferenceMessenger.Default.Send(new CloseMqttViewMessage(true));
        }
        #endregion Command

        /// <summary>
        /// The order is needed. The service must exist before InitTopics reads from it, and the
        /// templates are loaded before the topics so that each topic view model's Init already
        /// finds a filled collection.
        /// </summary>
        public void Init(Scada.AppDirs appDirs,int commLineNum, int deviceNum)
        {
            _MqttConfigService = new MqttConfigService(appDirs, commLineNum, deviceNum);
            InitLang();
            InitJsonStructTemplate();
            InitTopics();
            // Subscribe only after InitTopics, because InitTopics replaces MQTTConnectionOptionsVm. A
            // handler attached earlier would sit on the old object, and Dispose could not remove
            // it.
            MQTTConnectionOptionsVm.PropertyChanged += UpdateTopicLine;
            // The "this" entry acts as a format string, with the device number filling its first
            // placeholder.
            Title=string.Format(LangMqttView["this"], deviceNum);
        }
        private void InitLang()
        {
            // Only LanguageManager is resolved again here; LangMqttView keeps the dictionary
            // resolved in the constructor.
            LanguageManager = IOCHelper.Container.Resolve<ILanguageManager>()["SelroTor"];
        }
        private void InitJsonStructTemplate()
        {
            // Clearing first means a repeated Init does not duplicate templates in the shared
            // collection.
            _StructTemplateModels.Clear();
            _JsonSchemaDocuments = IOCHelper.Container.Resolve<JsonSchemaDocumentService>().GetAll().ToList();
            foreach (var item in _JsonSchemaDocuments)
            {
                _StructTemplateModels.Add(GetModelByJsonSchemaDoc(item));
            }
        }
        private void InitTopics()
        {
            // Both the line config and the topic configs come from the service; the panels are
            // cleared before being rebuilt from them.
            MQTTConnectionOptionsVm = _MqttConfigService.GetLineConfig();
            var (pubConfigs, subConfigs) = _MqttConfigService.GetConfig();

            PubTopics.Children.Clear();
            SubTopics.Children.Clear();
            // IsMoreTopic counts both lists together. For example, 1 pub + 0 sub gives false,
            // while 1 pub + 1 sub gives true on both views.
            var totalCount = pubConfigs.Count()+ subConfigs.Count();
            if (pubConfigs.Count() > 0)
            {
                
                foreach (var item in pubConfigs)
                {
                    var view = new TopicView();
                    var vm = new PubTopicViewModel();
                    vm.IsMoreTopic = totalCount > 1;
                    vm.Id = Id;
                    vm.ConfigVm = item;
                    vm.LanguageManager= LanguageManager;
                    vm.LangMqttView = LangMqttView;
                    vm.StructTemplateModels = _StructTemplateModels;
                    vm.Init();
                    AddEventPubTopic(vm);
                    view.DataContext = vm;
                    PubTopics.Children.Add(view);
                }
                
            }
            if (subConfigs.Count() > 0)
            {
                foreach (var item in subConfigs)
                {
                    var view = new TopicView();
                    var vm = new SubTopicViewModel();
                    vm.IsMoreTopic = totalCount > 1;
                    vm.Id = Id;
                    vm.ConfigVm = item;
                    vm.LanguageManager = LanguageManager;
                    vm.LangMqttView = LangMqttView;
                    vm.StructTemplateModels = _StructTemplateModels;
                    vm.Init();
                    AddEventSubTopic(vm);
                    view.DataContext = vm;
                    SubTopics.Children.Add(view);
                }
            }
        }
        /// <summary>
        /// Copies a stored schema document into a template model. Tags are matched by exact,
        /// case-sensitive string comparison, and tags other than the two known names are ignored.
        /// </summary>
        private StructTemplateModel GetModelByJsonSchemaDoc(JsonSchemaDocument document)
        {
            var model = new StructTemplateModel(0,document.Id);
            model.TemlateName = document.Name;
            model.TemplateJson = document.SchemaJson;
            model.CreatDataTime = document.CreateTime;
            model.TemlateDescription = document.Description;
            // Clearing first makes the template types come only from this document's tags.
            model.TemplateTypes.Clear();

            foreach (var tag in document.Tags)
            {
                if (tag.Equals("StructType"))
                {
                    model.TemplateTypes.Add(TemplateType.StructType);
                }
                else if (tag.Equals("MaterialListType"))
                {
                    model.TemplateTypes.Add(TemplateType.MaterialListType);
                }
            }
            return model;
        }
        /// <summary>
        /// Writes the line config first and then collects topics in panel order. For each topic,
        /// the template whose name matches StructTemplateName is looked up (the first match wins)
        /// and its JSON schema is copied into the config before SetSave is called.
        /// </summary>
        private void SaveConfig()
        {
            try
            {
                _MqttConfigService.SaveLineConfig(MQTTConnectionOptionsVm);
                List<PubConfigVm> pubConfigs = new List<PubConfigVm>();
                List<SubConfigVm> subConfigs = new List<SubConfigVm>();

                foreach (var item in PubTopics.Children)
                {
                    if (item is TopicView view)
                    {
                        if (view.DataContext is PubTopicViewModel model)
                        {
                            //保存时获取Template Json
                            var localModel = _StructTemplateModels.FirstOrDefault(m => m.TemlateName.Equals(model.ConfigVm.StructTemplateName));
                            // When no template name matches, StructTemplate keeps whatever value
                            // the config already held.
                            if (localModel != null)
                            {
                                model.ConfigVm.StructTemplate = localModel.GetJsonSchemaRemoveESC();

                            }
                            model.ConfigVm.SetSave();
                            pubConfigs.Add(model.ConfigVm);
                        }
                    }
                }
                foreach (var item in SubTopics.Children)
                {
                    if (item is TopicView view)
                    {
                        if (view.DataContext is SubTopicViewModel model)
                        {
                            //保存时获取Template Json
                            var localModel=_StructTemplateModels.FirstOrDefault(m => m.TemlateName.Equals(model.ConfigVm.StructTemplateName));
                            if (localModel != null)
                            {
                                model.ConfigVm.StructTemplate = localModel.GetJsonSchemaRemoveESC();
                               
                            }
                            model.ConfigVm.SetSave();
                            subConfigs.Add(model.ConfigVm);
                        }
                    }
                }
                // Pub and sub configs are handed to the service together in one call.
                _MqttConfigService.SaveConfig(pubConfigs, subConfigs);
                // This is reached only when every save call above returned without an exception,
                // so a failed save leaves CanSave true.
                CanSave = false;

                DialogHelperControl.ShowInfo(LangMqttView["SaveSuccessfully"], LanguageManager["Message"], LanguageManager["Confirm"]);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Stops at the first failure. The checks run in this order: an empty IP address, then each
        /// topic's own VerifyTopic (pub topics first), then duplicate topic names across both
        /// lists.
        /// </summary>
        private bool VerifyData()
        {
            // Only null or an empty string is rejected here; an address made only of whitespace
            // passes this check.
            if(string.IsNullOrEmpty(MQTTConnectionOptionsVm.IPAddress))
            {
                DialogHelperControl.ShowInfo(LangMqttView["IpAddressIsEmptyHint"], LanguageManager["Message"], LanguageManager["Confirm"]);
                return false;
            }
            //校验不同主题名称是否有重复项
            List<string> topics = new List<string>();
            foreach (var item in PubTopics.Children)
            {
                if (item is TopicView view)
                {
                    if (view.DataContext is PubTopicViewModel model)
                    {
                        if (!model.VerifyTopic())
                        {
                            return false;
                        }
                        topics.Add(model.ConfigVm.Topic);
                    }
                }
            }
            foreach (var item in SubTopics.Children)
            {
                if (item is TopicView view)
                {
                    if (view.DataContext is SubTopicViewModel model)
                    {
                        if (!model.VerifyTopic())
                        {
                            return false;
                        }
                        topics.Add(model.ConfigVm.Topic);
                    }
                }
            }
            // The duplicate check uses ordinal string equality across pub and sub topics together.
            // For example, topics ["a", "b", "a"] give a count of 3 against 2 distinct, so
            // validation fails, and a pub and a sub topic with the same name also fail.
            if (topics.Count != topics.Distinct().Count())
            {
                DialogHelperControl.ShowInfo(LangMqttView["TopicNameDuplicatedHint"], LanguageManager["Message"], LanguageManager["Confirm"]);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sets IsMoreTopic on every topic view from the combined child count: false when at most
        /// one topic remains, true otherwise.
        /// </summary>
        private void UpdateMoreTopicState()
        {
            if (PubTopics.Children.Count +SubTopics.Children.Count <=1)
            {
                foreach (var item in PubTopics.Children)
                {
                    if (item is TopicView view)
                    {
                        if (view.DataContext is PubTopicViewModel model)
                        {
                            model.IsMoreTopic = false;

                        }
                    }
                }
                foreach (var item in SubTopics.Children)
                {
                    if (item is TopicView view)
                    {
                        if (view.DataContext is SubTopicViewModel model)
                        {
                            model.IsMoreTopic = false;
                        }
                    }
                }

            }
            else
            {
                foreach (var item in PubTopics.Children)
                {
                    if (item is TopicView view)
                    {
                        if (view.DataContext is PubTopicViewModel model)
                        {
                            model.IsMoreTopic = true;
                        }
                    }
                }
                foreach (var item in SubTopics.Children)
                {
                    if (item is TopicView view)
                    {
                        if (view.DataContext is SubTopicViewModel model)
                        {
                            model.IsMoreTopic = true;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Any property change on the connection options, whatever its name, marks the form as
        /// changed.
        /// </summary>
        private void UpdateTopicLine(object sender, PropertyChangedEventArgs e)
        {
            CanSave = true;
        }

        /// <summary>
        /// Also attached to subscription view models; the update flag is ignored and only CanSave
        /// is raised.
        /// </summary>
        private void UpdatePubTopic(object sender, bool update)
        {
            CanSave = true;
        }
        /// <summary>
        /// Detaches the handlers first and then removes the view whose model has the same Id. Ids
        /// are unique because each read of Id advances the counter. Returning right after Remove
        /// means the loop never continues over the changed collection.
        /// </summary>
        private void DeletePubTopic(object sender, PubTopicViewModel topicViewModel)
        {
            RemoveEventPubTopic(topicViewModel);
            foreach (var item in PubTopics.Children)
            {
                if (item is TopicView view)
                {
                    if (view.DataContext is PubTopicViewModel model)
                    {
                        if (model.Id == topicViewModel.Id)
                        {
                            PubTopics.Children.Remove(view);
                            CanSave = true;
                            UpdateMoreTopicState();
                            return;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Same steps as DeletePubTopic, applied to the subscription panel.
        /// </summary>
        private void DeleteSubTopic(object sender, SubTopicViewModel topicViewModel)
        {
            RemoveEventSubTopic(topicViewModel);
            foreach (var item in SubTopics.Children)
            {
                if (item is TopicView view)
                {
                    if (view.DataContext is SubTopicViewModel model)
                    {
                        if (model.Id == topicViewModel.Id)
                        {
                            SubTopics.Children.Remove(view);
                            CanSave = true;
                            UpdateMoreTopicState();
                            return;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Must stay paired with RemoveEventPubTopic and use the same method groups, so that the
        /// matching -= really detaches these handlers.
        /// </summary>
        private void AddEventPubTopic(PubTopicViewModel topicViewModel)
        {
            topicViewModel.DeleteEventHandler += DeletePubTopic;
            topicViewModel.ChangedEventHandler += UpdatePubTopic;
        }

        private void AddEventSubTopic(SubTopicViewModel topicViewModel)
        {
            topicViewModel.DeleteEventHandler += DeleteSubTopic;
            // Subscription changes use the same handler as publish changes, because all it does is
            // set CanSave.
            topicViewModel.ChangedEventHandler += UpdatePubTopic;
        }
        private void RemoveEventPubTopic(PubTopicViewModel topicViewModel)
        {
            topicViewModel.DeleteEventHandler -= DeletePubTopic;
            topicViewModel.ChangedEventHandler -= UpdatePubTopic;
        }
        private void RemoveEventSubTopic(SubTopicViewModel topicViewModel)
        {
            topicViewModel.DeleteEventHandler -= DeleteSubTopic;
            topicViewModel.ChangedEventHandler -= UpdatePubTopic;
        }
        /// <summary>
        /// Handlers are removed before each Clear, since once a panel is cleared its view models
        /// can no longer be reached from here to unsubscribe.
        /// </summary>
        public void Dispose()
        {
            foreach (var item in PubTopics.Children)
            {
                if (item is TopicView view)
                {
                    if (view.DataContext is PubTopicViewModel model)
                    {
                        RemoveEventPubTopic(model);
                    }
                }
            }
            PubTopics.Children.Clear();
            foreach (var item in SubTopics.Children)
            {
                if (item is TopicView view)
                {
                    if (view.DataContext is SubTopicViewModel model)
                    {
                        RemoveEventSubTopic(model);
                    }
                }
            }
            SubTopics.Children.Clear();
            // Detaches from the options object that Init subscribed to, which is the one still
            // held after InitTopics replaced it.
            MQTTConnectionOptionsVm.PropertyChanged -= UpdateTopicLine;
        }
    }
}
