/*
 * Rebuilds the code model of controllers and projects after a solution loads. Each loaded item
 * gets its image updated and is added to a list in the current command's workspace. A continuation
 * passes that list, filtered to known project types, to BuildAndRestoreModules. That method orders
 * the modules by their references, stores the libraries converted from their parsed VM images,
 * waits for the type and reference managers, and then rebuilds the projects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions.Events;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.Rules;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.ImageParser.Utilities;
using STLib = RALROVO.SharkPLC.Compiler.STLib;

namespace RALROVO.SharkPLC.IDE.Definitions
{
	static class CodeModelEventHandlers
	{
		/// <summary>
		/// Workspace key of the list that gathers loaded items during one command.
		/// </summary>
		private const string WORKSPACEKEY = "ItemPartsLoadedEvent-2BEB98DF-299B-4E4E-A0E3-0CF95F1B5F0D";

		[EventSubscription]
		public static readonly IDisposable VariableModelRestoreAfterSolutionLoaded = SolutionEvents.ItemPartsLoadedEvent.Subscribe(
			item =>
			{
				SolutionModelRulesController.UpdateItemsImage(item);
				// Without a command context only the image update happens; nothing is gathered or
				// rebuilt.
				if (CommandContext.Current == null)  // If re-build solution from history
					return;

				// Locking the workspace keeps two handlers from each creating their own list or
				// adding to it at the same time.
				lock (CommandContext.Current.Workspace)
					((List<Item>)CommandContext.Current.Workspace.GetCreate(WORKSPACEKEY, () => new List<Item>())).Add(item);

				CommandContext.Current.Continue(ctx =>
					{
						var orgItems = (List<Item>)ctx.Workspace[WORKSPACEKEY];
						// Clearing the key means whichever continuation runs first takes the whole
						// batch; any later one reads null and skips the rebuild.
						ctx.Workspace[WORKSPACEKEY] = null;

						if (orgItems != null)
						{
							var items = orgItems.Where(solutionItem => SolutionImports.Current.ProjectTypeDescriptions.Any(projectDescription =>
								projectDescription.TypeId == solutionItem.TypeId)); 

							BuildAndRestoreModules(items.ToArray());
						}
					});
			}, matchPredicate: x => x.IsAnyItemOf(CmxNames.Item.Controller, CmxNames.Item.Project));

		private static async void BuildAndRestoreModules(IEnumerable<Item> modules)
		{
			var dependencyGraph = new DependencyGraph<Item>();

			var topLevelModuleItems = new List<Item>();

			// module name => module item
			var moduleByNameMap = new Dictionary<string, Item>(StringComparer.InvariantCultureIgnoreCase);

			// Distinct drops the same item seen twice, but two different items whose module names
			// differ only in case, such as Main and MAIN, throw instead.
			foreach (var module in modules.Distinct())
			{
				var moduleName = CompilationProperties.ModuleNameProperty.Get(module);
				Item existingModuleItem;
				if (moduleByNameMap.TryGetValue(moduleName, out existingModuleItem))
				{
					throw new ArgumentException(string.Format("Module named '{0}' already exists (a: {1}, b: {2})", moduleName, module, existingModuleItem));
				}

				moduleByNameMap.Add(moduleName, module);
			}

			foreach (var module in moduleByNameMap.Values)
			{
				var isTopLevelModule = true;

				// Only references inside this batch add edges, going from the referenced module to
				// the referring one; a module given such an edge is not a top-level starting
				// point.
				foreach (var refModuleData in CompilationProperties.ModuleReferencesProperty.Get(module))
					if (moduleByNameMap.ContainsKey(refModuleData.ModuleRef))
						if (dependencyGraph.AddEdge(moduleByNameMap[refModuleData.ModuleRef], module))
							isTopLevelModule = false;

				if (isTopLevelModule)
					topLevelModuleItems.Add(module);
			}

			// Grows as modules are converted, so each conversion receives the libraries of the
			// modules handled before it.
			STLib.Library[] libs = new STLib.Library[] { };

			var orderedModules = dependencyGraph.GetOrdering(topLevelModuleItems.ToArray());

			foreach (var module in orderedModules)
			{
				var image = CompilationProperties.ParsedVmImageProperty.Get(module);

				if (image != null)
				{
					var moduleLibs = ImageToLib.ConvertToLibrary(image, libs).Where(lib => lib.Name == CompilationProperties.ModuleNameProperty.Get(module));
					// Materialized once so the count check and Union below don't run the
					// conversion again.
					moduleLibs = moduleLibs.ToArray();

					if (moduleLibs.Count() != 0)
					{
						CompilationProperties.ModuleProperty.Set(module, moduleLibs);

						libs = libs.Union(moduleLibs).ToArray();
					}
				}	
			}

		    TypeManager.Current.Invalidate();

            //Frequently TypeManager.Current not loaded
		    await CodeModelEvents.TypeManagerInvalidatedEvent.WaitOneAsync();
            //Frequently ReferenceManager not loaded
		    await ApplicationEvents.ReferencesManagerUpdatedEvent.WaitOneAsync();

			// Only project items are rebuilt, with the Rebuild flag, phases up to code generation
			// and no cancellation.
			var rebuildProjects = orderedModules.WhereIsItem(CmxNames.Item.Project).ToArray();
			if (rebuildProjects.Length > 0)
			{
                using (var ctx = new ChangeContext("update after load"))
				{
                    CompilationParameters compParameters = new CompilationParameters { DesiredPhases = CompilationPhases.UptoGenerate };
                    BuildTask.ManyBundle.Invoke(new BuildTaskParameters(CancellationToken.None, compParameters, BuildTaskFlags.Rebuild), rebuildProjects);
				}
			}
		}
	}
}
