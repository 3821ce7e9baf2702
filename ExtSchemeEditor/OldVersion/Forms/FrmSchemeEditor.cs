/*
 * A child form that hosts the scheme editor web page in a WebView2 control. The file constructor
 * checks the Administrator context and the project's config database, sets the tab title to the
 * file name, and then starts asynchronous setup. That setup takes a control from WebView2Factory
 * and creates a WebEditorHandler for the file. It answers requests for the editor.local host from
 * local folders and then navigates to the editor page. The handler's modified flag is copied onto
 * ChildFormTag. Ctrl+S and Save both write through the handler, and closing the form disposes the
 * handler.
 */
using ExtWebView2.Common;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using Scada.Admin.Extensions.ExtSchemeEditor.Models;
using Scada.Admin.Interfaces;
using Scada.Admin.Project;
using Scada.Config;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using WinControls;

namespace Scada.Admin.Extensions.ExtSchemeEditor.Forms
{
    public class FrmSchemeEditor : Form, IChildForm, IViewChildForm
    {
        #region Property

        public ChildFormTag ChildFormTag { get; set; }
        /// <summary>
        /// Read on every request, so it always points at the views folder of the current project.
        /// </summary>
        private string ViewDir => adminContext.CurrentProject.Views.ViewDir;
        /// <summary>
        /// The WebEditor folder next to the application binaries holds the editor page's static
        /// files served under editor.local.
        /// </summary>
        private string WebEditorPath { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WebEditor");

        #endregion
        #region Field Private

        /// <summary>
        /// Virtual host the page is loaded from; requests to any other host are not answered by
        /// this form.
        /// </summary>
        private const string HostName = "editor.local";
        private WebView2? webView;
        private CoreWebView2? core;

        private readonly IAdminContext adminContext; // the Administrator context
        private readonly ConfigDatabase configDatabase;

        private string fileName;

        /// <summary>
        /// Null until InitializeWebView reaches its handler step; Save and OnFormClosing check for
        /// that.
        /// </summary>
        private WebEditorHandler handler;

        private OptionList? options;

        private System.ComponentModel.IContainer components;

        #endregion

        #region Constructor

        /// <summary>
        /// Called through this() by the file constructor, so the base size and layout are set
        /// before the web view is added.
        /// </summary>
        public FrmSchemeEditor()
        {
            InitializeComponent();
        }

        protected override bool ProcessCmdKey(ref System.Windows.Forms.Message msg, Keys keyData)
        {
            // Ctrl+S that reaches the form's command-key processing is saved and reported as
            // handled; all other keys go to the base.
            if (keyData == (Keys.S | Keys.Control))
            {
                Save();
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }


        public FrmSchemeEditor(IAdminContext adminContext, string fileName) : this()
        {
            // options stays null when the application config has no Editor entry.
            adminContext.AppConfig.CustomOptions.TryGetValue("Editor", out options);
            this.adminContext = adminContext ?? throw new ArgumentNullException(nameof(adminContext));
            // A missing project or a missing config database both stop construction with a
            // ScadaException.
            ConfigDatabase? database = adminContext.CurrentProject?.ConfigDatabase;

            if (database == null)
                throw new ScadaException("Configuration database must not be null.");

            this.configDatabase = database;
            this.fileName = fileName ?? throw new ArgumentNullException(nameof(fileName));

            // Only the file name is shown, e.g. C:\Views\a.xsv gives the title a.xsv.
            this.Text = new FileInfo(fileName).Name;

            // Not awaited: the constructor returns before the web view exists, and handler stays
            // null until setup reaches it.
            InitializeWebView();
        }

        #endregion

        #region Method Private


        /// <summary>
        /// async void, so exceptions here do not reach the constructor. The resource filter and
        /// handler are hooked before Navigate, so the first page request is already served locally.
        /// </summary>
        private async void InitializeWebView()
        {
            webView = await WebView2Factory.Instance.GetAsync();
            Controls.Add(webView);
            core = webView.CoreWebView2;

            handler = new WebEditorHandler(fileName, adminContext);
            // The id comes from the scheme file's id property. lang is the UI culture, and t, the
            // current tick count, makes each URL different.
            string url = $"https://{HostName}/index.html#/project?id={handler.ID}&lang={Scada.Lang.Locale.Culture}&t={DateTime.Now.Ticks}";
            core.DisableContextMenu().DisableSpecificKeys();
            // The pattern * with context All sends every request of every kind to
            // WebView_WebResourceRequested, which decides what to answer.
            core.AddWebResourceRequestedFilter("*", CoreWebView2WebResourceContext.All);
            core.WebResourceRequested += WebView_WebResourceRequested;

            // Copies the handler's modified flag onto the tab tag; before the tag is assigned,
            // changes are not reported.
            handler.IsConfigModifiedEvent += (ss, ee) =>
            {
                if (ChildFormTag != null)
                {
                    ChildFormTag!.Modified = ee;
                }
            };
            // The handler is registered before navigation, so messages the page sends at startup
            // have a receiver.
            core.RegisterHandler(handler);
            core.Navigate(url);
        }

        private void InitializeToolStrip()
        {
            ToolStrip toolStrip = new ToolStrip();
            toolStrip.Items.Add(new ToolStripLabel("This toolStrip only show in debugMode")
            {
                Font = new Font(FontFamily.GenericSansSerif, 8, FontStyle.Italic),
                ForeColor = System.Drawing.Color.Gray,
                Padding = new Padding(10, 0, 10, 0),
            });
            ToolStripButton getDataButton = new ToolStripButton("LoadPassage");
            toolStrip.Items.Add(getDataButton);
            Controls.Add(toolStrip);
            toolStrip.Dock = DockStyle.Top;
            getDataButton.Click += async (s, e) => MessageBox.Show(await handler?.LoadPassageAsync());

            ToolStripButton loadCnlDataButton = new ToolStripButton("LoadCnl");
            toolStrip.Items.Add(loadCnlDataButton);
            Controls.Add(toolStrip);
            toolStrip.Dock = DockStyle.Top;
            loadCnlDataButton.Click += async (s, e) => MessageBox.Show(JsonSerializer.Serialize(adminContext.CurrentProject.ConfigDatabase.GetCnlDto().ToList()));
        }

        private void WebView_WebResourceRequested(object sender, CoreWebView2WebResourceRequestedEventArgs e)
        {
            var requiredUri = new Uri(e.Request.Uri);
            if (string.Equals(requiredUri.Host, HostName, StringComparison.OrdinalIgnoreCase))
            {
                string filePath;
                // The check ignores case, so /viewassets/... also takes the view-assets branch.
                if (requiredUri.LocalPath.StartsWith("/ViewAssets", true, CultureInfo.CurrentCulture))
                {
                    filePath = Path.Combine(ViewDir, "ViewAssets", requiredUri.LocalPath.TrimStart('/'));
                }
                else
                {
                    filePath = Path.Combine(WebEditorPath, requiredUri.LocalPath.TrimStart('/'));
                }

                // When the file does not exist, e.Response is left unset and WebView2 continues
                // with the request itself.
                if (File.Exists(filePath))
                {
                    // The whole file is read into memory for each request, and the stream becomes
                    // the response body.
                    MemoryStream memoryStream = new MemoryStream(File.ReadAllBytes(filePath));
                    var response = core.Environment.CreateWebResourceResponse(
                        memoryStream, 200,
                        "OK", $"Content-Type: {GetContentType(filePath)}");
                    e.Response = response;
                }
            }
        }
        /// <summary>
        /// The extension is lower-cased first, so .PNG maps like .png. A file with no extension or
        /// an unlisted one gets application/octet-stream.
        /// </summary>
        private string GetContentType(string filePath)
        {
            var extension = Path.GetExtension(filePath).ToLower();
            switch (extension)
            {
                case ".html":
                case ".htm":
                    return "text/html";
                case ".css":
                    return "text/css";
                case ".js":
                    return "application/javascript";
                case ".json":
                    return "application/json";
                case ".xml":
                    return "application/xml";
                case ".png":
                    return "image/png";
                case ".jpg":
                case ".jpeg":
                    return "image/jpeg";
                case ".gif":
                    return "image/gif";
                case ".svg":
                    return "image/svg+xml";
                case ".ico":
                    return "image/x-icon";
                case ".woff":
                    return "font/woff";
                case ".woff2":
                    return "font/woff2";
                case ".ttf":
                    return "font/ttf";
                case ".otf":
                    return "font/otf";
                case ".mp4":
                    return "video/mp4";
                case ".ogg":
                    return "audio/ogg";
                case ".webm":
                    return "video/webm";
                case ".mp3":
                    return "audio/mpeg";
                case ".wav":
                    return "audio/wav";
                case ".avi":
                    return "video/x-msvideo";
                case ".mov":
                    return "video/quicktime";
                case ".wmv":
                    return "video/x-ms-wmv";
                case ".mpeg":
                case ".mpg":
                    return "video/mpeg";
                case ".flv":
                    return "video/x-flv";
                case ".mkv":
                    return "video/x-matroska";
                case ".3gp":
                    return "video/3gpp";
                case ".3g2":
                    return "video/3gpp2";
                case ".asf":
                    return "video/x-ms-asf";
                case ".m4v":
                    return "video/x-m4v";
                default:
                    return "application/octet-stream";
            }
        }

        #endregion

        #region Event Members

        /// <summary>
        /// Save files here
        /// </summary>
        public async void Save()
        {
            // Writes the editor's last posted scheme to disk and clears the modified flag; before the
            // web view has started there is nothing to save.
            if (handler == null) return;
            // Because Save is async void, a failed write surfaces as an unobserved exception here
            // rather than at the caller.
            await handler.SaveChangesAsync();
        }

        #endregion

        /// <summary>
        /// Sets an 800 by 450 client area and a placeholder title, which the file constructor
        /// replaces with the file name.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Text = "FrmSchemeEditor";

        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Disposing the handler unregisters it from the messenger, so channel-table saves no
            // longer reach a closing editor.
            handler?.Dispose();
            base.OnFormClosing(e);
        }

        /// <summary>
        /// components holds only what InitializeComponent created; the web view is a child control
        /// and is disposed by the base Form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
