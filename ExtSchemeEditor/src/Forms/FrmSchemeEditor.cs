/*
 * Hosts a WebView2-based scheme editor for one view of the current project. The constructor
 * resolves the admin context and the view file path, then starts the web view asynchronously.
 * InitializeWebView gets a WebView2 from a factory and creates a WebEditorHandler for the file. It
 * also watches the image folder and pushes image lists to the page. Every web request goes through
 * a WebViewRouter, which serves JSON endpoints and static files under a local host name, and then
 * the editor page is loaded. Modified events from the handler set ChildFormTag, Save awaits the
 * handler and broadcasts a content-changed message, and closing releases the handler, the watcher
 * and the message registrations.
 */
using CommunityToolkit.Mvvm.Messaging;

using DryIoc;

using ExtWebView2.Common;
using ExtWebView2.Common.Models;
using ExtWebView2.Common.Router;

using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

using MoreLinq;

using Scada.Admin.Extensions.ExtSchemeEditor.Models;
using Scada.Admin.Interfaces;
using Scada.Admin.Project;
using Scada.Config;
using Scada.CustomDataExt.Models;
using Scada.Web;
using Scada.Web.Dto.View;
using Scada.Web.Services;
using Scada.Web.Services.Shared;

using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.Json;

using QualeNia.Interfaces;

using Resolver = DryIoc.Resolver;

namespace Scada.Admin.Extensions.ExtSchemeEditor.Forms
{
    /// <summary>
    /// Title and ChildFormTag raise PropertyChanged through SetField, so listeners are notified
    /// only when the new value differs from the stored one.
    /// </summary>
    public class FrmSchemeEditor : Form, IChildForm, IViewChildForm, IDocumentForm, INotifyPropertyChanged
    {
        private readonly DryIoc.IContainer _container;
        private WebViewRouter _router;
        /// <summary>
        /// Used in the start address, given to the router, and given to the static file host
        /// mapping, so the page and the routes share one origin.
        /// </summary>
        private const string HostName = "editor.local";
        private string title;
        private ChildFormTag childFormTag;
        private System.ComponentModel.IContainer? components;
        public string Title
        {
            get { return title; }
            set { SetField(ref title, value); }
        }
        public ChildFormTag ChildFormTag
        {
            get { return childFormTag; }
            set { SetField(ref childFormTag, value); }
        }

        /// <summary>
        /// Read through adminContext on every access, so it follows whatever CurrentProject is at
        /// that moment.
        /// </summary>
        private string ViewDir => adminContext.CurrentProject.Views.ViewDir;
        /// <summary>
        /// The view's images, which the router serves under /images.
        /// </summary>
        private string ImageDir => Path.Combine(ViewDir, "images");
        public ViewMeta Meta { get; }
        private WebView2? webView;
        private CoreWebView2? core;
        private readonly IAdminContext adminContext;
        /// <summary>
        /// Folder of front-end files beside the executable, served as the root of the host.
        /// </summary>
        private string WebEditorPath { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WebEditor");
        private readonly ConfigDatabase configDatabase;
        private string fileName;
        private WebEditorHandler handler;
        private IImageAssetsManager? AssetsManager;
        private readonly ViewBuilder _viewBuilder;

        public FrmSchemeEditor()
        {
            InitializeComponent();
        }

        private OptionList? options;
        /// <summary>
        /// Throws if the container yields no IAdminContext or the project has no configuration
        /// database. InitializeWebView is async void, so the constructor returns before handler,
        /// core and webView are set.
        /// </summary>
        public FrmSchemeEditor(ViewMeta meta, DryIoc.IContainer container) : this()
        {
            this._container = container;
            this.Meta = meta;
            this.adminContext = Resolver.Resolve<IAdminContext>(container) ?? throw new ArgumentNullException(nameof(adminContext));
            // options stays null when the app config has no "Editor" entry.
            adminContext.AppConfig.CustomOptions.TryGetValue("Editor", out options);
            this._viewBuilder = container.Resolve<ViewBuilder>();
            configDatabase = adminContext.CurrentProject?.ConfigDatabase
                                ?? throw new ScadaException("Configuration database must not be null.");
            fileName = Path.Combine(adminContext.CurrentProject.Views.ViewDir, meta.FileName);
            Title = this.Text = meta.Name;
            InitializeWebView();

            // The form itself is the recipient, and OnFormClosing removes it with UnregisterAll.
            // Only messages for this view's Id rename the form.
            WeakReferenceMessenger.Default.Register<SelroTor.ViewModels.Messages.DocumentMessage.Views.ViewSettingChangedMessage>(this, (r, m) =>
            {
                if (m.Meta.Id == this.Meta.Id)
                {
                    this.Title = this.Text = m.Meta.Name;
                }
            });
        }

        private async void InitializeWebView()
        {

            webView=await WebView2Factory.Instance.GetAsync();
            this.Controls.Add(webView);
            core = webView.CoreWebView2;

            // The handler must exist before the image watch starts, because the ImagesChanged
            // callback posts through it.
            handler = new WebEditorHandler(fileName, this, _container);

            // The watcher reports changes off the UI thread, so the list is posted through the form.
            AssetsManager = _container.Resolve<IImageAssetsManager>();
            AssetsManager.ImagesChanged += (s, e) => BeginInvoke(new Action(() => handler.PostImageList(GetImageUrls())));
            AssetsManager.StartWatch(ImageDir);

            string initialAddress = $"https://{HostName}/index.html#/project?id={handler.ID}&lang={Scada.Lang.Locale.Culture}&t={DateTime.Now.Ticks}";

            //禁用键盘事件
            webView.CoreWebView2.DisableContextMenu().DisableSpecificKeys();
            // The "*" filter over all resource contexts makes every request raise
            // WebResourceRequested, so the router decides how each one is answered.
            core.AddWebResourceRequestedFilter("*", CoreWebView2WebResourceContext.All);
            // The router is built before the request handler is attached, so the callback never
            // sees a null _router.
            InitializeWebViewRouter();
            core.WebResourceRequested += (s, e) => {
                _router.Handle(e);
            };

            // The modified flag is forwarded only once a ChildFormTag has been assigned; until
            // then changes are not reflected.
            handler.IsConfigModifiedEvent += (ss, ee) =>
            {
                if (ChildFormTag != null)
                {
                    ChildFormTag.Modified = ee;
                }
            };

            // The handler is registered before navigation so the page can reach it as soon as it
            // loads.
            core.RegisterHandler(handler);

            core.Navigate(initialAddress);
        }

        private void InitializeWebViewRouter()
        {
            _router = new WebViewRouter(core, HostName);

            // Builds the view tree from the project's views config for this view's Id and wraps it
            // as { children }.
            _router.MapGet("/ViewNodes", e =>
            {
                var viewTreeNode = _viewBuilder.BuildTree(adminContext.CurrentProject.Views.ConfigFile, Meta.Id);
                var data = new { children = viewTreeNode };
                return WebViewRouteResult.Json(core, data);
            });

            // Expects a viewId query value that parses as a Guid. For example, viewId=abc or a
            // missing value returns data "" with an error msg instead of the view JSON.
            _router.MapGet("/Api/Scheme/SchemeDocument", routeParams =>
            {
                if (routeParams.TryGetValue("viewId", out var viewIdStr) && Guid.TryParse(viewIdStr, out var viewId))
                {
                    var json = _viewBuilder.GetView(viewId, adminContext.CurrentProject.Views.ViewDir).Json;
                    var data = new { data = json };
                    return WebViewRouteResult.Json(core, data);
                }
                return WebViewRouteResult.Json(core, new { data = "", msg = "Invalid viewId format." });
            });

            // Each resolved module adds its own routes to the same router and core.
            var modules= _container.ResolveMany<IWebViewModule>();
            modules.ForEach(x =>
            {
                x.RegisterRoutes(_router, core);
            });

            #region API列表

            // Gathers the Api entries of all modules, skipping null ones, into one JSON list.
            _router.MapGet("/Api/List", e =>
            {
                var list= modules.SelectMany(x => x.Api).Where(x=>x!=null).ToList();
                return WebViewRouteResult.Json(core, list);
            });

            #endregion

            // Static mappings are registered after the API routes.
            _router.MapStaticFile("/images", ViewDir);
            _router.MapStaticFileHost(HostName, WebEditorPath);
        }

        /// <summary>
        /// The addresses of the watched images, such as /images/pump.png.
        /// </summary>
        internal IEnumerable<string> GetImageUrls() =>
            AssetsManager.Images.Select(x => "/images/" + Path.GetRelativePath(ImageDir, x).Replace('\\', '/'));

        /// <summary>
        /// Builds a top-docked strip whose buttons show the handler's passage text or the
        /// serialized channel list in message boxes.
        /// </summary>
        private void InitializeToolStrip()
        {
            var toolStrip = new ToolStrip();
            // 创建一个说明文字的ToolStripLabel
            toolStrip.Items.Add(new ToolStripLabel("This toolStrip only show in debugMode")
            {
                Font = new Font(FontFamily.GenericSansSerif, 8, FontStyle.Italic),
                ForeColor = Color.Gray,
                Padding = new Padding(10, 0, 10, 0)
            });

            var loadPassageButton = new ToolStripButton("LoadPassage");

            toolStrip.Items.Add(loadPassageButton);
            Controls.Add(toolStrip);
            toolStrip.Dock = DockStyle.Top;

            loadPassageButton.Click += async (s, e) =>
            {
                MessageBox.Show(await handler?.LoadPassageAsync());
            };

            var loadCnlButton = new ToolStripButton("LoadCnl");
            toolStrip.Items.Add(loadCnlButton);
            Controls.Add(toolStrip);
            toolStrip.Dock = DockStyle.Top;
            loadCnlButton.Click += async (s, e) =>
            {
                var list = AdminDataBaseHelper.GetCnlDto(adminContext.CurrentProject.ConfigDatabase);
                MessageBox.Show(JsonSerializer.Serialize(list));
            };
        }

        /// <summary>
        /// The extension is lower-cased first, so "logo.PNG" maps to image/png. Unknown or missing
        /// extensions fall back to application/octet-stream.
        /// </summary>
        private string GetContentType(string filePath)
        {
            var extension = Path.GetExtension(filePath).ToLower();
            return extension switch
            {
                ".html" or ".htm" => "text/html",
                ".css" => "text/css",
                ".js" => "application/javascript",
                ".json" => "application/json",
                ".xml" => "application/xml",
                ".png" => "image/png",
                ".jpg" or ".jpeg" => "image/jpeg",
                ".gif" => "image/gif",
                ".svg" => "image/svg+xml",
                ".ico" => "image/x-icon",
                ".woff" => "font/woff",
                ".woff2" => "font/woff2",
                ".ttf" => "font/ttf",
                ".otf" => "font/otf",
                ".mp4" => "video/mp4",
                ".ogg" => "audio/ogg",
                ".webm" => "video/webm",
                ".mp3" => "audio/mpeg",
                ".wav" => "audio/wav",
                ".avi" => "video/x-msvideo",
                ".mov" => "video/quicktime",
                ".wmv" => "video/x-ms-wmv",
                ".mpeg" or ".mpg" => "video/mpeg",
                ".flv" => "video/x-flv",
                ".mkv" => "video/x-matroska",
                ".3gp" => "video/3gpp",
                ".3g2" => "video/3gpp2",
                ".asf" => "video/x-ms-asf",
                ".m4v" => "video/x-m4v",
                _ => "application/octet-stream",
            };
        }

        /// <summary>
        /// The content-changed message is sent only after the save finishes, so listeners read the
        /// saved file. Before the web view has started there is nothing to save and nothing is sent.
        /// </summary>
        public async void Save()
        {
            if (handler == null) return;
            await handler.SaveChangesAsync();
            WeakReferenceMessenger.Default.Send(new SelroTor.ViewModels.Messages.DocumentMessage.Views.ViewContentChangedMessage(Meta));
        }

        /// <summary>
        /// The handler is disposed and the image watch stopped before the base closing logic runs;
        /// the message registrations are removed afterwards.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            handler?.Dispose();
            AssetsManager?.StopWatch();
            base.OnFormClosing(e);
            WeakReferenceMessenger.Default.UnregisterAll(this);
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Returns whether the value changed. For example, setting the same Title twice stores it
        /// and raises PropertyChanged only the first time.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Only the designer container is released here; the handler and watcher are handled in
        /// OnFormClosing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// The Text set here is replaced by the view name in the main constructor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(800, 450);
            Text = "FrmSchemeEditor";
        }


    }
}
