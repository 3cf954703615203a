/*
 * Hooks HMI commissioning dependencies into the IDE's generic copy and paste commands. On copy, a
 * compound part attaches a dependency bundle holding the commissioning dataset and template
 * elements to each item that defines them, and a copy finalizer then clears every such bundle
 * property again. On paste, a compound part stores an UnbundleContext in the command workspace and
 * runs each distinct bundler's prerequisite check once. The paste finalizer reads that context and
 * the acted items list back from the same workspace, creates an HMI project if the context asks
 * for one, and unbundles each distinct dependency. If the context entry is absent, the finalizer
 * returns without doing anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Definitions.HmiCommissioningModel.Bundling;

namespace RALROVO.SharkPLC.IDE.Definitions.Behavior
{
    /// <summary>
    /// Holds no instance state; all four commands are built once in the static constructor and kept
    /// in the readonly fields at the end of the class.
    /// </summary>
    internal static class BaseCommandImplHmiCommissioning
    {
        /// <summary>
        /// Workspace key whose value is read as a List&lt;Item&gt;; if the entry is absent or of
        /// another type, the paste finalizer returns early.
        /// </summary>
        private const string ItemsKey = "actedItems";
        /// <summary>
        /// Public so that other commands running in the same paste can read the same workspace
        /// entry that the paste finalizer looks up.
        /// </summary>
        public const string CopyPasteUnbundleContextKey = "CopyPasteUnbundleContextKey";

        static BaseCommandImplHmiCommissioning()
        {
            // Bundle HMI targets on copy (templates + referenced datasets)
            s_BundleOnCopy = CommandFactory.CreateCompound<Tuple<IEnumerable<ICopyPaste>, IDataObject>>(
                BaseCommands.Copy,
                new CommandPartColl<Tuple<IEnumerable<ICopyPaste>, IDataObject>>
                {
                    RC.When(CopyPasteCommandContract.TargetsDetermined),
                    CopyPasteCommandContract.OperationChecked,
                    delegate
                    {
                        // A cancelled command or a disallowed operation leaves the copied items
                        // without any bundle.
                        if (CommandContext.CurrentToken.IsCancellationRequested)
                            return;

                        if (!CopyPasteCommandContract.IsOperationAllowed())
                            return;

                        // One copy target can yield several items, since
                        // GetItemsWithCopyPasteDependency walks its whole subtree, parent
                        // included.
                        foreach (var deviceItem in CopyPasteCommandContract.GetUnwrappedTargets().OfType<Item>().SelectMany(GetItemsWithCopyPasteDependency))
                        {
                            // Create bundle if not exists
                            var bundle = DevicePrototypePropertiesHmi.CopyPasteBundle.Get(deviceItem);
                            // An existing bundle is reused, so an item reached twice gets both
                            // elements added to one bundle instead of losing the first one.
                            if (bundle == null)
                            {
                                bundle = new DependencyBundle();
                                DevicePrototypePropertiesHmi.CopyPasteBundle.Set(deviceItem, bundle);
                            }

                            // Bundle the commissioning dataset
                            var commissioningDataset = DevicePrototypePropertiesHmi.CommissioningDataset.Get(deviceItem);
                            // Null when the item defines only a template; the null value is still
                            // passed on to Bundle.
                            var datasetItem = commissioningDataset?.Element;
                            BundlingManager.Instance.Bundle(bundle, datasetItem);

                            // Bundle the commissioning template
                            var commissioningTemplate = DevicePrototypePropertiesHmi.CommissioningTemplate.Get(deviceItem);
                            var templateItem = commissioningTemplate?.Element;
                            BundlingManager.Instance.Bundle(bundle, templateItem);
                        }
                    }
                },
                _ => true);

            // Cleanup bundle property after copy
            s_CopyFinalizerRemoveBundles = CommandFactory.CreateFinalizer<object>(
                BaseCommands.Copy,
                _ =>
                {
                    // Clears bundles from every descendant of the targets, not only from the items
                    // selected on copy, so no bundle is left on a source item.
                    foreach (var item in CopyPasteCommandContract.GetUnwrappedTargets().OfType<Item>().SelectMany(x => x.DescendantsAndSelf())
                                 .Where(DevicePrototypePropertiesHmi.CopyPasteBundle.IsDefinedFor).OfType<Item>())
                    {
                        // UnsetValue removes the property, so a later copy starts without the
                        // bundle from an earlier one.
                        DevicePrototypePropertiesHmi.CopyPasteBundle.Set(item, PropertyDefinitionBase.UnsetValue);
                    }
                });

            // Prepare the unbundle context and check bundler prerequisites on paste
            s_PasteWithHmiDependenciesImplementation = CommandFactory.CreateCompound(
                "ISelectable",
                BaseCommands.Paste,
                new ContractCommandPartColl<ICopyPaste, Tuple<IEnumerable<ICopyPaste>, IDataObject>>
                {
                    RC.When(CopyPasteCommandContract.CopyPasteDataPrepared),
                    CopyPasteCommandContract.DataChecked,
                    async (_, __) =>
                    {
                        if (CommandContext.CurrentToken.IsCancellationRequested)
                            return;

                        if (!CopyPasteCommandContract.IsOperationAllowed())
                            return;

                        // Ordinal set of type ids, so each bundler checks prerequisites at most
                        // once per paste; three dependencies sharing one type id trigger one
                        // check.
                        var checkedBundlers = new HashSet<string>(StringComparer.Ordinal);

                        var unbundleContext = new UnbundleContext();

                        // First throws if the global lookup holds no SolutionDocument.
                        var ideDocument = (IEnumerable<object>)GlobalContext.LookupManager.GlobalLookup["IDocument"];
                        unbundleContext.Solution = ideDocument.OfType<SolutionDocument>().First();

                        // get a workspace and push our unbundle context onto it so downstream commands can find it
                        var workspace = CommandContext.CurrentWorkspace;
                        // The same instance is handed to each bundler below, and the finalizer
                        // later reads ProjectCreationInfo and IsOperationAllowed from it.
                        workspace[CopyPasteUnbundleContextKey] = unbundleContext;

                        // Check prerequisites for all bundlers
                        foreach (var item in CopyPasteCommandContract.GetCopyPasteData().OfType<Item>().SelectMany(item => item.DescendantsAndSelf())
                                     .Where(DevicePrototypePropertiesHmi.CopyPasteBundle.IsDefinedFor))
                        {
                            // A defined but null bundle contributes nothing.
                            var bundle = DevicePrototypePropertiesHmi.CopyPasteBundle.Get(item);
                            if (bundle == null)
                                continue;

                            foreach (var dependency in bundle.Dependencies)
                            {
                                var typeId = dependency.Item?.TypeId;
                                // Dependencies without an item or type id are skipped, and Add
                                // returns false for a type id that has already been checked.
                                if (typeId == null || !checkedBundlers.Add(typeId))
                                    continue;

                                // Type ids with no registered bundler are skipped without a check.
                                if (!BundlingManager.Instance.TryGetBundler(typeId, out var bundler))
                                    continue;
                                // Awaited inside the loop, so checks run one after another in
                                // traversal order.
                                await bundler.CheckPrerequisites(unbundleContext).AsActivity().ConfigureAwait().Post();
                            }
                        }
                    }
                },
                (targets, parameters) => true);

            // Create the HMI project if needed and unbundle dependencies after paste
            s_PasteFinalizerUnbundleDependencies = CommandFactory.CreateFinalizer<object>(
                BaseCommands.Paste,
                async _ =>
                {
                    if (CommandContext.CurrentToken.IsCancellationRequested)
                        return;

                    if (!CopyPasteCommandContract.IsOperationAllowed())
                        return;

                    var workspace = CommandContext.CurrentWorkspace;
                    // Both workspace entries must be present and correctly typed; otherwise the
                    // paste finalizer does nothing.
                    if (!workspace.TryGetValue(ItemsKey, out var items) || !(items is List<Item> actedItems))
                        return;

                    // Check for unbundle context
                    if (!workspace.TryGetValue(CopyPasteUnbundleContextKey, out var contextObj) || !(contextObj is UnbundleContext unbundleContext))
                        return;

                    // When IsOperationAllowed is false, the finalizer stops before any project is
                    // created or dependency unbundled.
                    if (!unbundleContext.IsOperationAllowed)
                        return;

                    // Create HMI project first if needed (before unbundling)
                    await CreateHmiProjectIfNecessary(unbundleContext).AsActivity().ConfigureAwait().Post();

                    // Unbundle dependencies from all pasted items
                    var dependencies = actedItems
                        .SelectMany(item => item.DescendantsAndSelf())
                        .Where(DevicePrototypePropertiesHmi.CopyPasteBundle.IsDefinedFor)
                        .Select(DevicePrototypePropertiesHmi.CopyPasteBundle.Get)
                        .Where(bundle => bundle != null)
                        .SelectMany(bundle => bundle.Dependencies)
                        .DistinctBy(item => item.Id)
                        .ToList();

                    // Dependencies are deduplicated by Id, so a dataset referenced by two pasted
                    // devices is unbundled once; this runs after project creation, so the new
                    // project already exists in the solution.
                    foreach (var dependency in dependencies)
                    {
                        BundlingManager.Instance.Unbundle(dependency, unbundleContext);
                    }
                });
        }

        /// <summary>
        /// Returns at once without ProjectCreationInfo; otherwise builds an "hmi_project" item from
        /// the info's name and path, adds it to the solution, and saves it.
        /// </summary>
        private static async Task CreateHmiProjectIfNecessary(UnbundleContext context)
        {
            if (context.ProjectCreationInfo == null) return;

            var hmiProjectInfo = context.ProjectCreationInfo;
            var hmiProject = (Item)Factory.Current.Create("hmi_project", HmiProjectProperties.HmiProjectKindProperty, HmiProjectKind.Project,
                HmiProjectProperties.NameProperty, hmiProjectInfo.Name,
                HmiProjectProperties.DefinitionStreamPathProperty, hmiProjectInfo.Path);

            // The new project becomes a child of the solution that the paste compound part stored
            // on the context.
            context.Solution.Children.Add(hmiProject);

            // default(CancellationToken) can never be cancelled, so cancelling the paste does not
            // stop this save.
            await SaveTask.InvokeSaveMany(default(CancellationToken), hmiProject).AsActivity();
        }

        /// <summary>
        /// Gets the items in the scope which define copy/paste dependencies
        /// </summary>
        private static IEnumerable<Item> GetItemsWithCopyPasteDependency(Item scope)
        {
            // Selects items which either define a commissioning template or a commissioning dataset
            return scope.DescendantsAndSelf().OfType<Item>()
                .Where((Item item) => DevicePrototypePropertiesHmi.CommissioningTemplate.Get(item) != null ||
                                      DevicePrototypePropertiesHmi.CommissioningDataset.Get(item) != null);
        }

        /// <summary>
        /// Enumerates copy-paste bundle dependencies for items
        /// </summary>
        private static IEnumerable<DependencyItem> EnumerateDependencies<TBundle>(IEnumerable<Item> items)
        {
            // Walks every descendant of each item and flattens the dependencies of all non-null
            // bundles, keeping duplicates, unlike the paste finalizer, which deduplicates by Id.
            return items
                .SelectMany(item => item.DescendantsAndSelf())
                .Where(DevicePrototypePropertiesHmi.CopyPasteBundle.IsDefinedFor)
                .Select(DevicePrototypePropertiesHmi.CopyPasteBundle.Get)
                .Where(bundle => bundle != null)
                .SelectMany(bundle => bundle.Dependencies);
        }

        /// <summary>
        /// Each of these four fields is assigned only in the static constructor and carries the
        /// CommandImplementation attribute.
        /// </summary>
        [CommandImplementation]
        private static readonly ICommand s_BundleOnCopy;

        [CommandImplementation]
        private static readonly ICommand s_CopyFinalizerRemoveBundles;

        [CommandImplementation]
        private static readonly ICommand s_PasteWithHmiDependenciesImplementation;

        [CommandImplementation]
        private static readonly ICommand s_PasteFinalizerUnbundleDependencies;
    }
}
