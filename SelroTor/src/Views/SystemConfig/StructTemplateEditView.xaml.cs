/*
 * Window that hosts a local web page in WebView2, registered as the view for
 * StructTemplateEditViewModel. Once loaded, it initializes the browser, maps the JsonSchemaEdit
 * folder to a virtual host, navigates to index.html and registers the view model's handler. A
 * close message closes it only when IsClose is true.
 */
using CommunityToolkit.Mvvm.Messaging;
using ExtWebView2.Common;
using Microsoft.Web.WebView2.Core;
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using QualeNia.AutoRegister.Attributes;
using Path = System.IO.Path;
using SelroTor.ViewModels.SystemConfig;
using SelroTor.Messages;

namespace SelroTor.Views.SystemConfig
{
    [RegisterAsView(typeof(StructTemplateEditViewModel))]
    /// <summary>
    /// StructTemplateEditView.xaml 的交互逻辑
    /// </summary>
    public partial class StructTemplateEditView : Window
    {
        public StructTemplateEditView()
        {
            InitializeComponent();
            Loaded += StructTemplateEditView_Loaded ;
            WeakReferenceMessenger.Default.Register<StructTemplateEditView, MessageCloseStructTemplateEditView>(this, (recipient, message) =>
            {
                recipient.ViewClose(message);
            });
        }

        /// <summary>
        /// Close requests with IsClose false leave the window open.
        /// </summary>
        private void ViewClose(MessageCloseStructTemplateEditView messageClose)
        {
            if (messageClose.IsClose)
            {
                this.Close();
            }
        }

        private async void StructTemplateEditView_Loaded(object sender, RoutedEventArgs e)
        {
            // Built from the application base directory, so the page folder does not depend on the
            // process working directory.
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "JsonEditor\\JsonSchemaEdit");
            if (this.DataContext is StructTemplateEditViewModel editViewModel)
            {
                // Must finish before CoreWebView2 is touched, because that property is null until
                // initialization completes; a DataContext of another type skips loading entirely.
                await webView.EnsureCoreWebView2Async(null);
                webView.CoreWebView2.SetVirtualHostNameToFolderMapping("editor.local", path, CoreWebView2HostResourceAccessKind.Allow);
                // The mapping above must already exist for this host to resolve, and the changing
                // tick value keeps the page from being served from cache.
                webView.CoreWebView2.Navigate($"https://editor.local/index.html?t={DateTime.Now.Ticks}");
                webView.CoreWebView2.RegisterHandler(editViewModel.JsonSchemaHandler);
            }
        }
    }
}
