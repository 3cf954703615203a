using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using RALROVO.Core.Extensions;
using RALROVO.Core.Logging;

namespace RALROVO.ApplicationModel.Infrastructure
{
    /// <summary>
    /// Loads the modules composed in the container (Modules) and the resource dictionaries of the
    /// IDE's resource assemblies. The shell's container holds this loader; the IDE's API assembly
    /// (266, not in the shell's catalog: it exports a region manager of its own) gives its own.
    /// </summary>
    [InheritedExport]
    public class ModuleLoader
    {
        protected static readonly RalrovoTraceSource Trace = TraceManager.Get(typeof(ModuleLoader), "module", "loader", "debug");

        [ImportMany]
        public IEnumerable<IModule> Modules { get; set; }

        public bool IsLoading { get; protected set; }

        /// <summary>
        /// Initializes every module, one at a time, between the modules-changed events, then tells
        /// that the application is initialized (as the API's loader does).
        /// </summary>
        public virtual async Task Initialize()
        {
            if (Modules.Count() > 0)
            {
                IsLoading = true;
                await Definitions.Events.ApplicationEvents.ModulesChangedEvent.PublishAsync(true);
                foreach (var module in Modules)
                {
                    module.Initialize();
                    Trace.TraceInformation("{0} module has initialized", module.GetType());
                }
                IsLoading = false;
                await Definitions.Events.ApplicationEvents.ModulesChangedEvent.PublishAsync(false);
                await Definitions.Events.ApplicationEvents.ApplicationInitializedEvent.PublishAsync(false);
            }
        }

        /// <summary>Merges the resource dictionaries of the named assemblies into the application's resources.</summary>
        public void LoadResources(string[] assemblyNames)
        {
            foreach (var name in assemblyNames)
                MergeResourceDictionaries(name);
        }

        /// <summary>Merges the resource dictionaries of the named module assemblies into the application's resources.</summary>
        public void LoadModuleResources(string[] assemblyNames)
        {
            foreach (var name in assemblyNames)
                MergeResourceDictionaries(name);
        }

        /// <summary>
        /// Every public resource dictionary class of the assembly (a XAML dictionary with its
        /// code-behind) is made and merged; an assembly that is not found is traced and skipped.
        /// </summary>
        private static void MergeResourceDictionaries(string assemblyName)
        {
            Assembly assembly;
            try
            {
                assembly = Assembly.Load(assemblyName);
            }
            catch (Exception ex)
            {
                Trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "resource assembly {0} not loaded: {1}", assemblyName, ex.Message);
                return;
            }

            var application = Application.Current;
            if (application == null)
                return;

            var dictionaries = assembly.GetTypes()
                .Where(x => x.IsPublic && !x.IsAbstract && typeof(ResourceDictionary).IsAssignableFrom(x) && x.GetConstructor(Type.EmptyTypes) != null)
                .OrderBy(x => x.FullName);
            foreach (var type in dictionaries)
            {
                var dictionary = (ResourceDictionary)Activator.CreateInstance(type);
                application.Resources.MergedDictionaries.Add(dictionary);
                Trace.TraceInformation("resources {0} merged from {1}", type.FullName, assemblyName);
            }
        }
    }
}
