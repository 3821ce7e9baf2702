/*
 * Links one scheme file with the editor page. Construction reads the file, takes its id, and keeps
 * the text as both the saved and the current config; it also listens for saved channel tables so
 * it can resend lookups. When the page reports it is ready, the handler posts the saved scheme,
 * type mappings, channel list and image addresses. Each scheme the page posts becomes the current
 * config and is compared with the saved one to set the modified flag. SaveChangesAsync writes the
 * current config and resets that comparison, and disposal unregisters from the messenger.
 */
using CommunityToolkit.Mvvm.Messaging;
using DryIoc;
using ExtWebView2.Common;
using ExtWebView2.Common.Attributes;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using Scada.Admin.Extensions.ExtSchemeEditor.Forms;
using Scada.Admin.Messages;
using Scada.Log;
using System.Text.Json;
using System.Windows.Input;

namespace Scada.Admin.Extensions.ExtSchemeEditor
{
    internal class WebEditorHandler : WebView2InteractionHandler
    {
        private readonly string filePath;
        private readonly IAdminContext context;
        private readonly FrmSchemeEditor form;
        private bool _disposed = false;

        /// <summary>
        /// Raised with true when the current and saved configs differ and false when they match,
        /// after every posted scheme and every save.
        /// </summary>
        internal EventHandler<bool>? IsConfigModifiedEvent;
        public string ID { get; private set; }
        public string SavedConfig { get; private set; } = string.Empty;
        public string CurrentConfig { get; private set; } = string.Empty;

        /// <summary>
        /// LoadConfig runs before the messenger registration, so a missing or malformed file throws
        /// before anything is registered.
        /// </summary>
        public WebEditorHandler(string filePath, FrmSchemeEditor form, IContainer container)
        {
            this.filePath = filePath;
            this.form = form;
            this.context = container.Resolve<IAdminContext>();
            LoadConfig();
            // Only saves of the table named Cnl trigger a resend of the mappings and channel list;
            // Dispose removes this registration.
            WeakReferenceMessenger.Default.Register<DataTableSavedMessage>(this, (r, m) =>
            {
                if (m.Name == "Cnl")
                {
                    PostMappings();
                    PostChannelList();
                }
            });
        }

        public bool IsConfigModified { get; private set; }

        [WebMessageMethod]
        internal void OnInitComplete()
        {
            // The saved scheme goes first, then the lookups, channels and image addresses.
            PostSchemeConfig();
            PostMappings();
            PostChannelList();
            PostImageList(form.GetImageUrls());
        }

        [WebMessageMethod]
        internal void OnPostSchemeConfig(string schemeConfig)
        {
            // Stored as raw text without parsing; an unchanged repost clears the modified flag.
            CurrentConfig = schemeConfig;
            CheckConfigModified();
        }

        /// <summary>
        /// The page asks to save after posting its scheme; the form writes the file and reports the
        /// changed view.
        /// </summary>
        [WebMessageMethod]
        internal void OnSave()
        {
            form.Save();
        }

        /// <summary>
        /// The addresses of the view's images, under /images.
        /// </summary>
        internal void PostImageList(IEnumerable<string> images)
        {
            PostMessage(images.ToList(), nameof(PostImageList));
        }

        private void PostSchemeConfig()
        {
            PostMessage(SavedConfig, nameof(PostSchemeConfig));
        }


        private void PostChannelList()
        {
            var list = context.CurrentProject.ConfigDatabase.GetCnlDto().ToList();
            list = MapChannelType(list);
            PostMessage(list, nameof(PostChannelList));
        }

        /// <summary>
        /// Changes types in place, folding 3 into 1 and 4 into 2, to match PostMappings dropping
        /// keys 3 and 4; e.g. types 1, 3, 4, 5 become 1, 1, 2, 5.
        /// </summary>
        private List<CnlDto> MapChannelType(List<CnlDto> channelList)
        {
            channelList.ForEach(x =>
            {
                if (x.ChannelType == 3)
                {
                    x.ChannelType = 1;
                }
                if (x.ChannelType == 4)
                {
                    x.ChannelType = 2;
                }
            });
            return channelList;
        }

        private void PostMappings()
        {
            var configDatabase = context.CurrentProject.ConfigDatabase;
            var dataType = configDatabase.DataTypeTable
                .ToMapping(x => x.DataTypeID, x => x.Name, true);
            // Keys 3 and 4 are removed, so the page gets no names for the types that
            // MapChannelType folds away.
            var cnlType = configDatabase.CnlTypeTable.ToMapping(x => x.CnlTypeID, x => x.Name, true)
                .Where(x => x.Key != 3 && x.Key != 4)
                .ToDictionary(x => x.Key, x => x.Value);
            // The payload serializes as an object with dataType and cnlType maps.
            PostMessage(new { dataType = dataType, cnlType = cnlType }, nameof(PostMappings));
        }

        private void CheckConfigModified()
        {
            // Modified means StringExt.StringComparison finds the saved and current texts unequal.
            IsConfigModified = !StringExt.StringComparison(SavedConfig, CurrentConfig, true);
            IsConfigModifiedEvent?.Invoke(this, IsConfigModified);
        }

        internal async Task SaveChangesAsync()
        {
            // There is no await, so the write finishes before the task returns. If the write
            // throws, SavedConfig is unchanged and the flag stays set.
            System.IO.File.WriteAllText(filePath, CurrentConfig, System.Text.Encoding.UTF8);
            SavedConfig = CurrentConfig;
            CheckConfigModified();
        }

        /// <summary>
        /// The file must be JSON with an "id" property at its root. Otherwise the constructor
        /// throws. Until the page posts a scheme, saving writes the file back unchanged.
        /// </summary>
        private void LoadConfig()
        {
            SavedConfig = CurrentConfig = System.IO.File.ReadAllText(filePath);
            var root = JsonDocument.Parse(SavedConfig).RootElement;
            // If the id value is JSON null, ID becomes null.
            this.ID = root.GetProperty("id").GetString();
        }


        public async Task<string> LoadPassageAsync()
        {
            // Reads the page's sessionStorage entry whose key is the scheme id.
            return await LoadSessionStorage(ID);
        }

        private async Task<string> LoadSessionStorage(string key)
        {
            // The key is serialized as a JSON string, so the id goes into the script as a quoted,
            // escaped literal.
            string script = $"sessionStorage.getItem({JsonSerializer.Serialize(key)});";
            var result = await WebView.ExecuteScriptAsync(script);
            // A missing entry comes back as null JSON and returns null. Otherwise the string is
            // unwrapped once, then leading and trailing quote characters are trimmed.
            return JsonSerializer.Deserialize<string>(result)?.Trim('"', '\'');
        }

        protected override void OnError(Exception ex)
        {
            // The error is logged under this class name before the base handling runs.
            context.ErrLog.WriteError(ex, nameof(WebEditorHandler));
            base.OnError(ex);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Unregistering runs on every call, including repeated and finalizer calls; the rest
            // runs only once.
            WeakReferenceMessenger.Default.UnregisterAll(this);
            if (_disposed)
            {
                return;
            }
            if (disposing)
            {
                // 释放托管资源
                IsConfigModifiedEvent = null;
                base.Dispose();
            }
            _disposed = true;
        }

        ~WebEditorHandler()
        {
            // The finalizer path only unregisters and marks the handler disposed; it does not
            // touch the event or the base.
            Dispose(false);
        }
    }
}
