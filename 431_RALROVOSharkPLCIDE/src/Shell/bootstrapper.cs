/*
 * Starts the IDE by building a MEF container and wiring Composite regions to it. The container
 * draws on the executing assembly, the assemblies of four referenced types and every assembly in
 * the IDE module directory. Run works in a fixed order: compose the container, publish it through
 * the service locator and GlobalContext, capture the UI synchronization context, register region
 * adapters and default behaviors, create and show the shell, attach the region manager, and then
 * initialize the module loader. Adapters must be registered before the shell, because region
 * creation looks up adapter mappings through the locator.
 */
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Logging;
using RALROVO.SharkPLC.IDE.Definitions;
using Microsoft.Practices.Composite.Presentation.Regions;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.ServiceLocation;
using Xceed.Wpf.AvalonDock;

namespace RALROVO.SharkPLC.IDE.Shell
{
    public class Bootstrapper
    {
        /// <summary>
        /// Trace source with two tags, used to log each loaded module file and each catalog part.
        /// </summary>
        protected static readonly RalrovoTraceSource Trace = TraceManager.Get(typeof(Bootstrapper),new[]{"module","debug"});
        /// <summary>
        /// Set once in Run and null before that, so the Configure methods depend on Run having
        /// composed it first.
        /// </summary>
        public CompositionContainer Container { get; private set; }

        protected DependencyObject CreateShell()
        {
            var shell = new Shell();
            shell.Show();
            return shell;
        }

        public void Run()
        {
            // Loads the assemblies found in the IDE module directory; LoadedFiles lists them for
            // tracing.
            var catalog = new DirectoryCatalog(PathNames.IdeModulePath.FullName);
            foreach (var file in catalog.LoadedFiles)
            {
                Trace.TraceInformation("Catalog loaded file '{0}'",file);
            }
            var compositionCatalog = new AggregateCatalog(new []
            {
                Assembly.GetExecutingAssembly(),
                Assembly.GetAssembly(typeof(RALROVO.ApplicationModel.Infrastructure.Document.Item)),
                Assembly.GetAssembly(typeof(RALROVO.SharkPLC.IDE.Definitions.Tasks.DeployTask)),
                Assembly.GetAssembly(typeof(RALROVO.SharkPLC.IDE.Definitions.CommunicationModel.CommunicationState)),
                Assembly.GetAssembly(typeof(RALROVO.ApplicationModel.Infrastructure.IModule))
            }.Select(x => new AssemblyCatalog(x)).Concat(new ComposablePartCatalog[] { catalog }));
            foreach (var part in compositionCatalog.Parts)
            {
                Trace.TraceInformation("Catalog parts '{0}'",part);
            }
            // DisableSilentRejection makes a part with unsatisfied imports raise a composition
            // error instead of being quietly left out.
            Container = new CompositionContainer(compositionCatalog, CompositionOptions.DisableSilentRejection);
            // Adds a ServiceLocatorAdapter instance as a part of the container; the next line
            // relies on the container supplying IServiceLocator from it.
            AttributedModelServices.ComposeParts(Container, new ServiceLocatorAdapter(Container));
            // The provider resolves the locator from the container each time
            // ServiceLocator.Current is read.
            ServiceLocator.SetLocatorProvider(() => Container.GetExportedValue<IServiceLocator>());
            GlobalContext.Container = Container;
            // Run must be called on the UI thread, since Shell posts its exit command to the
            // context captured here.
            GlobalContext.UIContext = SynchronizationContext.Current;
            ConfigureRegionAdapterMappings();
            ConfigureDefaultRegionBehaviors();
            var shell = (DependencyObject)(CreateShell());
            if (shell != null)
            {
                // Attaches the container's region manager to the shell, and UpdateRegions then
                // creates any regions whose creation is still pending.
                RegionManager.SetRegionManager(shell, Container.GetExportedValue<IRegionManager>());
                RegionManager.UpdateRegions();
            }
            // Modules are initialized only after the shell and its regions exist.
            GlobalContext.ModuleLoader.Initialize();
        }

        protected virtual RegionAdapterMappings ConfigureRegionAdapterMappings()
        {
            // Returns null when the container exports no mappings; no adapters are registered in
            // that case.
            var regionAdapterMappings = Container.GetExportedValueOrDefault<RegionAdapterMappings>();
            if (regionAdapterMappings != null)
            {
                var selectorRegionAdapter = new SelectorRegionAdapter(Container.GetExportedValue<IRegionBehaviorFactory>());
                // Registering a type that already has a mapping throws, so this method can run
                // only once per mappings instance.
                regionAdapterMappings.RegisterMapping(typeof(DockingManager), (IRegionAdapter)new Regions.DockingManagerAdapter(Container.GetExportedValue<IRegionBehaviorFactory>()));
                // Lookups for a control type fall back to its nearest registered base type; for
                // example, a TabControl resolves through the Selector mapping.
                regionAdapterMappings.RegisterMapping(typeof(System.Windows.Controls.Primitives.MenuBase), (IRegionAdapter)new RegionMenuAdapter(Container.GetExportedValue<IRegionBehaviorFactory>()));
                regionAdapterMappings.RegisterMapping(typeof(RALROVO.Controls.Wpf.RibbonMenu), (IRegionAdapter)new RegionMenuAdapter(Container.GetExportedValue<IRegionBehaviorFactory>()));
                regionAdapterMappings.RegisterMapping(typeof(System.Windows.Controls.Primitives.Selector), (IRegionAdapter)new SelectorRegionAdapter(Container.GetExportedValue<IRegionBehaviorFactory>()));
                regionAdapterMappings.RegisterMapping(typeof(System.Windows.Controls.ItemsControl), (IRegionAdapter)new ItemsControlRegionAdapter(Container.GetExportedValue<IRegionBehaviorFactory>()));
                regionAdapterMappings.RegisterMapping(typeof(System.Windows.Controls.ContentControl), (IRegionAdapter)new ContentControlRegionAdapter(Container.GetExportedValue<IRegionBehaviorFactory>()));
            }
            return regionAdapterMappings;
        }

        protected virtual IRegionBehaviorFactory ConfigureDefaultRegionBehaviors()
        {
            // Null when no factory is exported; in that case nothing is added.
            var regionBehaviorFactory = Container.GetExportedValueOrDefault<IRegionBehaviorFactory>();
            if (regionBehaviorFactory != null)
            {
                // AddIfMissing keeps any type already registered under the same key, so only
                // absent keys get these defaults.
                regionBehaviorFactory.AddIfMissing("AutoPopulate",typeof(Microsoft.Practices.Composite.Presentation.Regions.Behaviors.AutoPopulateRegionBehavior));
                regionBehaviorFactory.AddIfMissing("ContextToDependencyObject",typeof(Microsoft.Practices.Composite.Presentation.Regions.Behaviors.BindRegionContextToDependencyObjectBehavior));
                regionBehaviorFactory.AddIfMissing("ActiveAware",typeof(Microsoft.Practices.Composite.Presentation.Regions.Behaviors.RegionActiveAwareBehavior));
                regionBehaviorFactory.AddIfMissing(Microsoft.Practices.Composite.Presentation.Regions.Behaviors.SyncRegionContextWithHostBehavior.BehaviorKey ,typeof(Microsoft.Practices.Composite.Presentation.Regions.Behaviors.SyncRegionContextWithHostBehavior));
                regionBehaviorFactory.AddIfMissing(RegionManagerRegistrationBehavior.BehaviorKey ,typeof(RegionManagerRegistrationBehavior));
            }
            return regionBehaviorFactory;
        }
    }
}
