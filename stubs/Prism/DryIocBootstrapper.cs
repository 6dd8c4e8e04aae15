// Stand-in for Prism.DryIoc (not served): the bootstrapper that makes the container, the shell and
// the modules, and the registration of views for navigation.
using System.Windows;
using DryIoc;
using Prism.Events;
using Prism.Modularity;
using Prism.Mvvm;
using Prism.Regions;

namespace Prism.DryIoc
{
    public abstract class DryIocBootstrapper
    {
        protected IContainer Container { get; private set; }

        protected IModuleCatalog ModuleCatalog { get; private set; }

        /// <summary>
        /// Makes the container (with itself, the region manager and the event aggregator as
        /// singletons), fills the module catalog, creates and initializes the shell, then creates
        /// each module through the container and initializes it.
        /// </summary>
        public void Run()
        {
            var container = new Container();
            container.RegisterInstance(typeof(IContainer), container);
            container.Register<IRegionManager, RegionManager>(Reuse.Singleton);
            container.Register<IEventAggregator, EventAggregator>(Reuse.Singleton);
            Container = container;
            ViewModelLocator.Container = container;

            ModuleCatalog = new ModuleCatalog();
            ConfigureModuleCatalog();

            CreateShell();
            InitializeShell();

            foreach (var moduleType in ModuleCatalog.Modules)
            {
                ((IModule)Container.Resolve(moduleType)).Initialize();
            }
        }

        protected abstract DependencyObject CreateShell();

        protected virtual void InitializeShell()
        {
        }

        protected virtual void ConfigureModuleCatalog()
        {
        }
    }

    public static class DryIocExtensions
    {
        /// <summary>Registers view T for navigation under its class name.</summary>
        public static void RegisterTypeForNavigation<T>(this IContainer container)
        {
            container.Register<object, T>(serviceKey: typeof(T).Name);
        }
    }
}
