/*
 * Window that hosts a local web page in WebView2, registered as the view for
 * MaterialListEditViewModel. On Loaded it initializes the browser, maps a folder beside the
 * executable to a virtual host, opens its index page and attaches the view model's handler. It
 * closes when a close message arrives with IsClose set.
 */
using CommunityToolkit.Mvvm.Messaging;
using ExtWebView2.Common;
using Microsoft.Web.WebView2.Core;
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Windows;
using System.Windows.Markup;
using Xceed.Wpf.Toolkit.Primitives;
using QualeNia.AutoRegister.Attributes;
using SelroTor.Messages;
using SelroTor.ViewModels.SystemConfig;
using Path = System.IO.Path;

namespace SelroTor.Views.SystemConfig
{
    [RegisterAsView(typeof(MaterialListEditViewModel))]
    /// <summary>
    /// MaterialListEditView.xaml 的交互逻辑
    /// </summary>
    public partial class MaterialListEditView : Window
    {
        public MaterialListEditView()
        {
            InitializeComponent();
            Loaded += MaterialListEditView_Loaded;
            WeakReferenceMessenger.Default.Register<MaterialListEditView, MessageCloseMaterialListEditView>(this, (recipient, message) =>
            {
                recipient.ViewClose(message);
            });
        }
        /// <summary>
        /// A message with IsClose false is ignored and the window stays open.
        /// </summary>
        private void ViewClose(MessageCloseMaterialListEditView messageClose)
        {
            if (messageClose.IsClose)
            {
                this.Close();
            }
        }
        private async void MaterialListEditView_Loaded(object sender, RoutedEventArgs e)
        {
            // Resolved from the application base directory rather than the working directory, so
            // the folder is found wherever the process starts.
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "JsonEditor\\JsonDataEdit");
            if (this.DataContext is MaterialListEditViewModel editViewModel)
            {
                // CoreWebView2 is null until this completes, so every call below follows the
                // await; nothing loads unless the DataContext is already the view model when
                // Loaded fires.
                await webView.EnsureCoreWebView2Async(null);
                webView.CoreWebView2.SetVirtualHostNameToFolderMapping("editor.local", path, CoreWebView2HostResourceAccessKind.Allow);
                // The tick count makes each URL distinct, so a cached older index page is not
                // reused.
                webView.CoreWebView2.Navigate($"https://editor.local/index.html?t={DateTime.Now.Ticks}");
                webView.CoreWebView2.RegisterHandler(editViewModel.JsonSchemaHandler);
            }
        }
    }
}
