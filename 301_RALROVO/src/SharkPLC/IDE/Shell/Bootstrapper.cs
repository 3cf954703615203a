/*
 * Starts the IDE by building a MEF catalog from a fixed set of framework assemblies plus the
 * module assemblies listed in an embedded resource. A container is created from that catalog and
 * exposed through the common service locator, and region adapters and default region behaviors are
 * registered on exports from it. The rest runs on the UI dispatcher: global context, resource
 * loading, creating and showing the Shell, wiring its region manager, initializing modules, then
 * the layout, theme and open commands. The region configuration must come after the container
 * exists and before the Shell is created, because region hosts in its tree look up the registered
 * adapters.
 */
using System;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Extensions;
using Microsoft.Practices.Composite.Presentation.Regions;
using Microsoft.Practices.Composite.Presentation.Regions.Behaviors;
using Xceed.Wpf.AvalonDock;

namespace RALROVO.SharkPLC.IDE.Shell
{
    public class Bootstrapper
    {
        protected static readonly RALROVO.Core.Logging.RalrovoTraceSource Trace = RALROVO.Core.Logging.TraceManager.Get(typeof(Bootstrapper), new string[]
        {
            "module",
            "debug"
        });

        /// <summary>
        /// Set once in Run; the region configuration methods and the service locator provider read
        /// it, so it must be assigned before they run.
        /// </summary>
        public System.ComponentModel.Composition.Hosting.CompositionContainer Container
        {
            get;
            private set;
        }

        public async System.Threading.Tasks.Task Run(App currentApplication, System.Windows.StartupEventArgs e)
        {
            // Module assemblies are loaded and checked first, so a bad module file stops startup
            // before any container exists.
            System.ComponentModel.Composition.Hosting.AggregateCatalog modulesCatalog = this.GetModulesCatalog();
            System.ComponentModel.Composition.Hosting.AggregateCatalog catalog = new System.ComponentModel.Composition.Hosting.AggregateCatalog(
                (from x in new System.Reflection.Assembly[]
                 {
                     System.Reflection.Assembly.GetExecutingAssembly(),
                     System.Reflection.Assembly.GetAssembly(typeof(RALROVO.ApplicationModel.Infrastructure.Document.Item)),
                     System.Reflection.Assembly.GetAssembly(typeof(RALROVO.SharkPLC.IDE.Definitions.Tasks.DeployTask)),
                     System.Reflection.Assembly.GetAssembly(typeof(RALROVO.SharkPLC.IDE.Definitions.CommunicationModel.CommunicationState)),
                     System.Reflection.Assembly.GetAssembly(typeof(RALROVO.ApplicationModel.Infrastructure.IModule))
                 }.Distinct() // Item and IModule are both in RALROVO.AppCore here: catalogued twice, every export would stand twice
                 select new System.ComponentModel.Composition.Hosting.AssemblyCatalog(x)).Concat<System.ComponentModel.Composition.Primitives.ComposablePartCatalog>(new System.ComponentModel.Composition.Primitives.ComposablePartCatalog[]
                 {
                     modulesCatalog
                 }).ToArray());
            foreach (System.ComponentModel.Composition.Primitives.ComposablePartDefinition part in catalog.Parts)
            {
                Bootstrapper.Trace.TraceInformation("Catalog parts '{0}'", new object[]
                {
                    part
                });
            }
            // DisableSilentRejection makes composition errors throw instead of letting MEF quietly
            // drop parts with unmet imports.
            this.Container = new System.ComponentModel.Composition.Hosting.CompositionContainer(catalog, System.ComponentModel.Composition.Hosting.CompositionOptions.DisableSilentRejection, Array.Empty<System.ComponentModel.Composition.Hosting.ExportProvider>());
            // The adapter is composed into the container so its imports are satisfied, and the
            // provider below asks the container for IServiceLocator on every
            // ServiceLocator.Current read instead of caching an instance.
            System.ComponentModel.Composition.AttributedModelServices.ComposeParts(this.Container, new object[]
            {
                new RALROVO.ApplicationModel.Infrastructure.ServiceLocatorAdapter(this.Container)
            });
            CommonServiceLocator.ServiceLocator.SetLocatorProvider(() => this.Container.GetExportedValue<CommonServiceLocator.IServiceLocator>());
            // Both calls need Container set, and their return values are not used here; they run
            // before the Shell is built so its DockingManager finds a mapping.
            this.ConfigureRegionAdapterMappings();
            this.ConfigureDefaultRegionBehaviors();
            // The outer await yields the Task returned by the async delegate and the inner await
            // waits for that delegate to finish, so Run completes only after the whole UI-side
            // startup, including opening command-line files.
            await await currentApplication.Dispatcher.InvokeAsync<System.Threading.Tasks.Task>(new System.Func<System.Threading.Tasks.Task>(async delegate ()
            {
                RALROVO.ApplicationModel.Infrastructure.GlobalContext.Container = this.Container;
                // Captured inside the dispatcher callback, so it is the UI thread's
                // synchronization context.
                RALROVO.ApplicationModel.Infrastructure.GlobalContext.UIContext = System.Threading.SynchronizationContext.Current;
                RALROVO.ApplicationModel.Infrastructure.GlobalContext.ModuleLoader.LoadResources(new string[]
                {
                    "RALROVO.SharkPLC.IDE.Resources",
                    "RALROVO.SharkPLC.IDE.Solution",
                    "RALROVO.SharkPLC.IDE.ValueEditors.Base"
                });
                // The entry assembly's resources are loaded by its simple name, after the three
                // fixed resource assemblies.
                RALROVO.ApplicationModel.Infrastructure.GlobalContext.ModuleLoader.LoadModuleResources(new string[]
                {
                    System.Reflection.Assembly.GetEntryAssembly().GetName().Name
                });
                currentApplication.MainWindow = new Shell();
                currentApplication.MainWindow.Show();
                // The region manager is attached only after the window exists and is shown, and
                // UpdateRegions processes the regions declared in it before the modules are
                // initialized.
                Microsoft.Practices.Composite.Presentation.Regions.RegionManager.SetRegionManager(currentApplication.MainWindow, this.Container.GetExportedValue<Microsoft.Practices.Composite.Regions.IRegionManager>());
                Microsoft.Practices.Composite.Presentation.Regions.RegionManager.UpdateRegions();
                await RALROVO.ApplicationModel.Infrastructure.GlobalContext.ModuleLoader.Initialize();
                await RALROVO.Core.Extensions.CommandableExtensions.InvokeIfCan(RALROVO.ApplicationModel.Definitions.Commands.BaseCommands.LoadLayout, null);
                await RALROVO.Core.Extensions.CommandableExtensions.InvokeIfCan(RALROVO.ApplicationModel.Definitions.Commands.BaseCommands.ApplyColorTheme, null);
                // Command-line arguments go to Open as a whole array; with no arguments the
                // command is not invoked.
                if (e.Args.Length != 0)
                {
                    await RALROVO.Core.Extensions.CommandableExtensions.InvokeIfCan(RALROVO.ApplicationModel.Definitions.Commands.BaseCommands.Open, e.Args);
                }
            }));
        }

        /// <summary>
        /// Reads the embedded resource as a list of file names, one per CRLF-separated line with
        /// empty lines skipped, so "A.dll\r\n\r\nB.dll" gives two entries. Each name is combined
        /// with the application base directory and loaded with Assembly.LoadFrom. It is accepted
        /// only if its public key token matches the shell's own; a mismatch throws
        /// InvalidDataException and aborts startup. The aggregate keeps the file order.
        /// </summary>
        private AggregateCatalog GetModulesCatalog()
        {
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            byte[] publicKeyToken = executingAssembly.GetName().GetPublicKeyToken();
            string[] moduleFiles;
            // A missing resource yields a null stream, which the StreamReader constructor rejects
            // with ArgumentNullException.
            using (Stream manifestResourceStream = executingAssembly.GetManifestResourceStream("RALROVO.SharkPLC.IDE.Shell.Modules"))
            {
                using (StreamReader streamReader = new StreamReader(manifestResourceStream))
                {
                    moduleFiles = streamReader.ReadToEnd().Split(new string[]
                    {
                        "\r\n"
                    }, StringSplitOptions.RemoveEmptyEntries);
                }
            }
            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            AssemblyCatalog[] moduleCatalogs = new AssemblyCatalog[moduleFiles.Length];
            for (int i = 0; i < moduleFiles.Length; i++)
            {
                string modulePath = Path.Combine(baseDirectory, moduleFiles[i]);
                Assembly moduleAssembly = Assembly.LoadFrom(modulePath);
                if (!moduleAssembly.GetName().GetPublicKeyToken().SequenceEqual(publicKeyToken))
                {
                    throw new InvalidDataException();
                }
                AssemblyCatalog assemblyCatalog = new AssemblyCatalog(moduleAssembly);
                Bootstrapper.Trace.TraceInformation("Catalog loaded file '{0}'", new object[]
                {
                    modulePath
                });
                moduleCatalogs[i] = assemblyCatalog;
            }
            ComposablePartCatalog[] catalogs = moduleCatalogs;
            return new AggregateCatalog(catalogs);
        }

        /// <summary>
        /// Registers adapters for the dock manager, menus, the ribbon menu, selectors, items
        /// controls and content controls, each given its own behavior factory taken from the
        /// container. If the container exports no RegionAdapterMappings, nothing is registered and
        /// null is returned.
        /// </summary>
        protected virtual RegionAdapterMappings ConfigureRegionAdapterMappings()
        {
            RegionAdapterMappings mappings = this.Container.GetExportedValueOrDefault<RegionAdapterMappings>();
            if (mappings != null)
            {
                mappings.RegisterMapping(typeof(DockingManager), new Regions.DockingManagerAdapter(this.Container.GetExportedValue<IRegionBehaviorFactory>()));
                mappings.RegisterMapping(typeof(MenuBase), new RegionMenuAdapter(this.Container.GetExportedValue<IRegionBehaviorFactory>()));
                mappings.RegisterMapping(typeof(RibbonMenu), new RegionMenuAdapter(this.Container.GetExportedValue<IRegionBehaviorFactory>()));
                mappings.RegisterMapping(typeof(Selector), new SelectorRegionAdapter(this.Container.GetExportedValue<IRegionBehaviorFactory>()));
                mappings.RegisterMapping(typeof(ItemsControl), new ItemsControlRegionAdapter(this.Container.GetExportedValue<IRegionBehaviorFactory>()));
                mappings.RegisterMapping(typeof(ContentControl), new ContentControlRegionAdapter(this.Container.GetExportedValue<IRegionBehaviorFactory>()));
            }
            return mappings;
        }

        /// <summary>
        /// AddIfMissing leaves any behavior already registered under the same key in place, so
        /// earlier registrations win. When the container has no behavior factory, nothing is
        /// registered and null is returned.
        /// </summary>
        protected virtual IRegionBehaviorFactory ConfigureDefaultRegionBehaviors()
        {
            IRegionBehaviorFactory behaviorFactory = this.Container.GetExportedValueOrDefault<IRegionBehaviorFactory>();
            if (behaviorFactory != null)
            {
                behaviorFactory.AddIfMissing("AutoPopulate", typeof(AutoPopulateRegionBehavior));
                behaviorFactory.AddIfMissing("ContextToDependencyObject", typeof(BindRegionContextToDependencyObjectBehavior));
                behaviorFactory.AddIfMissing("ActiveAware", typeof(RegionActiveAwareBehavior));
                behaviorFactory.AddIfMissing(SyncRegionContextWithHostBehavior.BehaviorKey, typeof(SyncRegionContextWithHostBehavior));
                behaviorFactory.AddIfMissing(RALROVO.ApplicationModel.Infrastructure.RegionManagerRegistrationBehavior.BehaviorKey, typeof(RALROVO.ApplicationModel.Infrastructure.RegionManagerRegistrationBehavior));
            }
            return behaviorFactory;
        }
    }
}
