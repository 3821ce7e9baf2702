using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using QualeNia.Language;
using Scada.Comm.Drivers.DrvMqtt.View.Models;
using Scada.Comm.Drivers.DrvSMQTTClient.Common;
using SelroTor.Models;
using System.Collections.ObjectModel;
using XvisualControls.Helper;

namespace Scada.Comm.Drivers.DrvMqtt.View.ViewModels
{
    /// <summary>
    /// One publish or subscribe topic of the device, shown in a TopicView.
    /// </summary>
    public abstract partial class TopicViewModel<TConfigVm> : ObservableObject where TConfigVm : ConfigVm
    {
        /// <summary>
        /// The view's ID, unique within the device window.
        /// </summary>
        public int Id { get; set; }

        public TConfigVm ConfigVm { get; set; }

        public ILanguageDictionary LanguageManager { get; set; }

        public ILanguageDictionary LangMqttView { get; set; }

        /// <summary>
        /// The JSON schema documents a json topic's value is checked against.
        /// </summary>
        public ObservableCollection<StructTemplateModel> StructTemplateModels { get; set; }

        /// <summary>
        /// The data type names a topic can take.
        /// </summary>
        public IEnumerable<string> DataTypes => KnownTypes.Types.Keys;

        /// <summary>
        /// Whether the device has other topics, so this one may be deleted.
        /// </summary>
        [ObservableProperty]
        private bool _IsMoreTopic;

        /// <summary>
        /// Raised when the topic's settings change.
        /// </summary>
        public event EventHandler<bool> ChangedEventHandler;

        public void Init()
        {
            ConfigVm.PropertyChanged += (sender, e) => ChangedEventHandler?.Invoke(this, true);
        }

        [RelayCommand]
        private void Delete()
        {
            OnDelete();
        }

        protected abstract void OnDelete();

        /// <summary>
        /// Checks that the driver can use the topic: a topic name without wildcards, since the driver
        /// publishes to it and matches received messages by it, a known data type, and a struct template
        /// for a json value.
        /// </summary>
        public bool VerifyTopic()
        {
            string hintKey = null;

            if (string.IsNullOrWhiteSpace(ConfigVm.Topic))
                hintKey = "TopicIsEmptyHint";
            else if (ConfigVm.Topic.IndexOfAny(['+', '#', '\0']) >= 0)
                hintKey = "TopicHasWildcardHint";
            else if (!KnownTypes.Types.TryGetValue(ConfigVm.DataType ?? "", out Type type))
                hintKey = "DataTypeIsEmptyHint";
            else if (type == typeof(System.Text.Json.JsonElement) &&
                !StructTemplateModels.Any(m => m.TemlateName == ConfigVm.StructTemplateName))
                hintKey = "StructTemplateIsEmptyHint";

            if (hintKey == null)
                return true;

            DialogHelperControl.ShowInfo(string.Format(LangMqttView[hintKey], ConfigVm.Topic),
                LanguageManager["Message"], LanguageManager["Confirm"]);
            return false;
        }
    }

    /// <summary>
    /// A topic the device publishes its commands to.
    /// </summary>
    public class PubTopicViewModel : TopicViewModel<PubConfigVm>
    {
        public event EventHandler<PubTopicViewModel> DeleteEventHandler;

        protected override void OnDelete() => DeleteEventHandler?.Invoke(this, this);
    }

    /// <summary>
    /// A topic whose messages become the value of a device tag.
    /// </summary>
    public class SubTopicViewModel : TopicViewModel<SubConfigVm>
    {
        public event EventHandler<SubTopicViewModel> DeleteEventHandler;

        protected override void OnDelete() => DeleteEventHandler?.Invoke(this, this);
    }
}
