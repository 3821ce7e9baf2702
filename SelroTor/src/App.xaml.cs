/*
 * Starts the Prism application on a DryIoc container. OnStartup installs hooks for unhandled
 * exceptions, assembly resolution and AutoMapper module registration, then calls base.OnStartup.
 * Prism then calls RegisterTypes, which initialises the shared static AppData and registers
 * services, localisation, storage contexts, module types and the IWebViewModule types found by the
 * loader. After that, CreateShell resolves MainWindow. All three exception hooks lead to
 * HandleException.
 */
using AutoMapper;

using DryIoc;

using ExtWebView2.Common;
using ExtWebView2.Common.Models;
using ExtWebView2.Common.Router;

using Microsoft.Web.WebView2.Core;

using Newtonsoft.Json;

using Prism.Container.DryIoc;
using Prism.DryIoc;
using Prism.Ioc;
using Prism.Navigation.Regions;

using Rougamo;

using Scada.Admin.App;
using Scada.Admin.App.Code;
using Scada.Admin.Extensions;
using Scada.Extension;
using Scada.Forms;
using Scada.Lang;
using Scada.Log;

using SelroTor.ViewModels;
using SelroTor.Views;

using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

using QualeNia;
using QualeNia.AOP.LoadingAOP;
using QualeNia.AutoRegister;
using QualeNia.Language;
using QualeNia.Providers;
using QualeNia.Services;

using ILog = Scada.Log.ILog;
using Window = System.Windows.Window;

namespace SelroTor
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : PrismApplication
    {
        /// <summary>
        /// The field is static and created when the type loads, so the AssemblyResolve handler can
        /// read it even before RegisterTypes calls Init.
        /// </summary>
        private static AppData appData = new AppData();
        /// <summary>
        /// This must be set before base.OnStartup, because that call leads to RegisterTypes, which
        /// registers these arguments in the container.
        /// </summary>
        private StartupEventArgs args;

        public App()
        {
        }
        /// <summary>
        /// The container neither tracks disposable transients for disposal nor rejects their
        /// registration, so it never disposes them.
        /// </summary>
        protected override DryIoc.Rules CreateContainerRules() => base.CreateContainerRules()
         .WithoutTrackingDisposableTransients()
         .WithoutThrowOnRegisteringDisposableTransient();

        private ILog ErrorLog => appData.ErrLog;
        protected override void OnStartup(StartupEventArgs e)
        {
            this.args = e;

            DispatcherUnhandledException += App_DispatcherUnhandledException;
            System.AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
            ScadaMapping.AutoMapperService.Initialize();
            // Each assembly loaded after this point has its mapping modules registered as it
            // loads. The event does not fire for assemblies that were loaded earlier.
            AppDomain.CurrentDomain.AssemblyLoad += (_, assemblyLoadArgs) =>
            {
                ScadaMapping.AutoMapperService.RegisterModules(assemblyLoadArgs.LoadedAssembly);
            };

            base.OnStartup(e);

        }
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            var container = containerRegistry.GetContainer();
            IOCHelper.Container = container;
            container.RegisterInstance(args);
            container.RegisterDelegate(() => ScadaMapping.AutoMapperService.GetMapper());
            // Init must run before the registrations below, which read State, ErrLog and AppDirs.
            // If BaseDirectory ends with a separator, as in X:\Prog\, GetDirectoryName drops only
            // that separator and yields X:\Prog.
            appData.Init(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory));
            container.RegisterInstanceMany(new[] { typeof(AppData), typeof(IAdminContext) }, appData);
            container.RegisterInstance<AppState>(appData.State);
            container.RegisterInstance(ErrorLog);
            container.Register<IStatusProvider, StatusProvider>(Reuse.Singleton);
            // The provider is resolved at once so its Culture can be set. Because it is a
            // singleton, later consumers receive this same configured instance.
            var svc = container.Resolve<IStatusProvider>();
            svc.Culture = appData.Culture;
            container.Register<ILanguageManager, LanguageManager>(Reuse.Singleton);
            var languageMgr = container.Resolve<ILanguageManager>();
            // Resources are loaded before any module constructor that reads localised strings from
            // this singleton is resolved.
            languageMgr.LoadAllResources();
            container.RegisterInstance<CommunityToolkit.Mvvm.Messaging.IMessenger>(CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default);
            container.RegisterInstance(new DataBaseStorage.StaticDataContext());
            container.RegisterInstance(new DocumentStorage.DocumentContext());
            container.Register<Scada.Web.Services.JsonSchemaDocumentService>(Reuse.Singleton);
            container.Register<Scada.Web.Services.JsonDataDocumentService>(Reuse.Singleton);
            container.Register<Commons.JsonInstrument>(Reuse.Singleton);
            // The admin program's main form is not shown: the IDE hosts its project tree and calls its
            // deployment handlers.
            container.Register<Scada.Admin.App.Forms.FrmMain>(Reuse.Singleton);

            Infrastructure.RegisterExt.RegisterModules(container,
    typeof(QualeNiaModule),
    typeof(SelroTorModule),
    typeof(Scada.Admin.App.AdminModule),
    typeof(ScadaAdminPresentationCommon.PresentationCommonModule),
    typeof(ScadaAdminPresentation.PresentationModule));
            // The view model is built by hand and registered as an instance, so every request gets
            // this one object. The next registration has no reuse, so DryIoc treats it as
            // transient.
            var appOptionMdl = new ViewModels.ApplicationOptionNode.ApplicationOptionsViewModel(container.Resolve<IRegionManager>());
            container.RegisterInstance<SelroTor.ViewModels.ApplicationOptionNode.ApplicationOptionsViewModel>(appOptionMdl);
            container.Register<ViewModels.ApplicationOptionNode.WebConfigViewModel>();   
            container.RegisterInstance(LoadingAttribute.LoadingManager);

            //load module
            Scada.Extension.InterfaceModuleLoader<IWebViewModule>.Create()
                .LoadModuleTypes(appData.AppDirs.LibDir, "*.IDEModule.dll")
                .LoadFromAppDomain()
                .ForEach(x =>
                {
                    // Each type the loader yields becomes another implementation of
                    // IWebViewModule, so the service ends up with one registration per module
                    // type.
                    container.Register(typeof(IWebViewModule), x);
                });
        }
        protected override Window CreateShell() => Container.Resolve<MainWindow>();

        protected override void ConfigureViewModelLocator()
        {
            base.ConfigureViewModelLocator();
            // Both resolvers return null, so Prism's naming convention never attaches a view model
            // automatically.
            Prism.Mvvm.ViewModelLocationProvider.SetDefaultViewTypeToViewModelTypeResolver(viewType => null);
            Prism.Mvvm.ViewModelLocationProvider.SetDefaultViewToViewModelTypeResolver(view => null);
        }

        /// <summary>
        /// Assemblies not found beside the program, such as those the plug-ins and driver views in
        /// LibDir depend on, are loaded from LibDir.
        /// </summary>
        private System.Reflection.Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            string libDir = appData.AppDirs.LibDir;
            // This handler is active from OnStartup on. While LibDir is empty, no lookup is made
            // and the load fails as it normally would.
            if (string.IsNullOrEmpty(libDir))
                return null;
            // Only the simple name is used. For example, a request for Foo.Bar, Culture=neutral
            // looks for Foo.Bar.dll in LibDir, and version and culture are not compared.
            string fileName = Path.Combine(libDir, new System.Reflection.AssemblyName(args.Name).Name + ".dll");
            return File.Exists(fileName) ? System.Reflection.Assembly.LoadFrom(fileName) : null;
        }

        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            HandleException(e.Exception, CommonPhrases.UnhandledException);
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (e.ExceptionObject is Exception ex)
                HandleException(ex, CommonPhrases.UnhandledException);
        }

        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            HandleException(e.Exception, CommonPhrases.UnhandledException);
            // Marking the exception handled keeps the application running after the error is
            // reported.
            e.Handled = true;
        }

        private void HandleException(Exception ex, string caption)
        {
            ScadaUiUtils.HandleError(appData.ErrLog, ex, caption);

            // show message
            try
            {
                // The try block means a failure while reporting cannot throw out of the handler.
                // For an InvalidOperationException whose message is Bad state, the second line of
                // the text reads InvalidOperationException: Bad state.
                string
                    msg = caption + ":" + '\n' +
                          ex.GetType().Name + ": " + ex.Message;

                // Invoke blocks the calling thread until the box is closed. With no current
                // Application or dispatcher, nothing is shown, but the write below still runs.
                Application.Current?.Dispatcher?.Invoke(() =>
                {
                    MessageBox.Show(msg, caption, MessageBoxButton.OK, MessageBoxImage.Error);
                });

                ErrorLog.WriteError(msg, msg);
            }
            catch
            {
                // do nothing
            }
        }
    }
}
