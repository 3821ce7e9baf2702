// Stand-in for Prism's DryIoc application class: builds the container, lets the application register its types, then creates and shows the shell.
using System.Windows;
using System.Windows.Markup;
using DryIoc;
using Prism.Container.DryIoc;
using Prism.Ioc;
using Prism.Navigation.Regions;

[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.DryIoc")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Ioc")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Mvvm")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Navigation.Regions")]

namespace Prism.DryIoc
{
    public abstract class PrismApplication : Application
    {
        /// <summary>
        /// Set in OnStartup before RegisterTypes runs.
        /// </summary>
        public IContainerProvider Container { get; private set; }

        protected virtual Rules CreateContainerRules() => Rules.Default;

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        /// <summary>
        /// Views here set their own view models, so by default nothing is configured.
        /// </summary>
        protected virtual void ConfigureViewModelLocator()
        {
        }

        protected abstract Window CreateShell();

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            var container = new global::DryIoc.Container(CreateContainerRules());
            var containerExtension = new DryIocContainerExtension(container);
            container.RegisterInstanceMany(new[] { typeof(IContainerRegistry), typeof(IContainerProvider) }, containerExtension);
            container.Register<IRegionManager, RegionManager>(Reuse.Singleton);
            Container = containerExtension;

            RegisterTypes(containerExtension);
            ConfigureViewModelLocator();

            var shell = CreateShell();
            if (shell != null)
            {
                MainWindow = shell;
                shell.Show();
            }
        }
    }
}
