/*
 * Provides the function block diagram editor's handlers for shared IDE commands (rename, copy,
 * paste, delete, global search and showing a search result) as static fields marked with
 * registration attributes. Renaming runs as two part lists linked through a rename contract step.
 * The first builds a refactor chunk for an FBD code unit and its declared variables. The second
 * bumps graph versions in every code project, and orders the renamed project's code units by their
 * call dependencies. Copy stores each node's metadata, and its nested variables' metadata, in the
 * command workspace under fresh GUIDs tagged onto the nodes; the paste finalizers read those tags
 * back, restore the metadata and remap references to the target project's module. Global search
 * matches node names and note titles or texts, and showing a result opens the editor and hands the
 * object to the editor's own command.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Service;
using RALROVO.SharkPLC.IDE.Definitions.Settings;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Infrastructure;
using RALROVO.SharkPLC.IDE.Infrastructure.HelperStructures;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.Core.Nt;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.IDE.Definitions.Originator;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.RefactorModel;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    /// <summary>
    /// Has no instance state: every command is a static field built by its initializer. The only
    /// mutable static state is the subscription set and its lock, which are used while pasted nodes
    /// wait for their variable models to resolve.
    /// </summary>
    static class BaseComamndImplFbdEditor
    {
        #region Command Rename Item

        /// <summary>
        /// First rename phase. Its part list names Rename_2_Refactor, and the second phase is keyed
        /// with RC.When on that same step, which links the two lists through the contract.
        /// </summary>
        [ItemDefinition, Definition("codeunit")]
        static IDefinitionChunk m_RenameItemCommandImplementation = ItemCommandDefinition.CreateCompound<Item, string>(BaseCommands.RenameItem,
            new ItemCommandPartColl<Item, string>()
            {
                RC.When(RenameCommandContract.Rename_1_CheckInput),
                RenameCommandContract.Rename_2_Refactor,
                new System.Action<Item, string>((x, par) =>
                {
                    // Acts only when the contract marked the rename valid and the target is a code
                    // unit whose language property is "fbd"; any other item is left to other
                    // handlers.
                    if (RenameCommandContract.IsRenameValid && x.IsItem("codeunit") && x.Get(CodeUnitProperties.CodeUnitLanguageTypeProperty) == "fbd")
                    {
                        // Original is the code unit's current reference, and FullName is the new
                        // name passed as the command parameter.
                        var refactorChunk = new CodeUnitRefactorChunk() { Original = x.GetRef(), FullName = par };
                        var graph = x.GetDocument() as FbdGraph;

                        // Each node that declares a local or I/O variable becomes a child chunk.
                        // It maps the variable's old library name, in the project's module, to a
                        // name qualified by the new unit name. For a rename to Motor, a node named
                        // Speed gets $Motor$.Speed.
                        refactorChunk.AddChildren(graph.Nodes.Where(node => node.GetDeclaresLocalOrIo()).Select(node => new VariableRefactorChunk()
                        {
                            Original = LibraryElementReference.Create(node.GetFullNameEscaped(), node.Project.Get(CompilationProperties.ModuleNameProperty)),
                            FullName = "$" + refactorChunk.FullName + "$." + node.NameIdentifier.EscapedValue
                        }).AsEnumerable());

                        // Goes through the refactor command's can-execute check rather than
                        // running the refactor directly.
                        RefactorCommands.Refactor.InvokeIfCan(refactorChunk);
                    }
                })
            }, RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules.SolutionRules.ItemCommandCanExecutePredicate);

        /// <summary>
        /// Second rename phase, registered for both projects and code units. It bumps FBD graph
        /// versions after the refactor step so that diagrams pick up the renamed references.
        /// </summary>
        [ItemDefinition, Definition("project")]
        [Definition("codeunit")]
        static IDefinitionChunk m_RenameItemCommandImplementation_phase2 = ItemCommandDefinition.CreateCompound<Item, string>(BaseCommands.RenameItem,
            new ItemCommandPartColl<Item, string>()
            {
                RC.When(RenameCommandContract.Rename_2_Refactor),
                RenameCommandContract.Rename_3_FBDIncrementVersions,
                new System.Action<Item, string>((x, par) =>
                {
                    if (!RenameCommandContract.IsRenameValid)
                        return;

                    // Walks every item in the global "codeproj" lookup, not just the renamed one.
                    // The renamed project gets ordered updates, and every other project gets a
                    // plain bump.
                    foreach (var proj in GlobalContext.LookupManager.GlobalLookup["codeproj"].OfType<Item>())
                    {
                        var codeUnits = proj.Descendants().WhereIsItem("codeunit").OfType<Item>().ToArray();

                        // x is the renamed item. Dependency ordering applies only when the project
                        // being visited is that item.
                        if (proj == x)
                        {
                            // Maps each FBD code unit of the project to the code units its nodes
                            // call. Code units without an FbdGraph document never enter this map.
                            var dependencyGraph = new Dictionary<Item, List<Item>>();

                            foreach (var codeUnit in codeUnits)
                            {
                                if (codeUnit.GetDocument() is FbdGraph graph)
                                {
                                    var dependencies = new List<Item>();

                                    foreach (var node in graph.Nodes)
                                    {
                                        if (node.Call != null)
                                        {
                                            // Calls still carry the project's old name, so they
                                            // are resolved against RenameCommandContract.OldName.
                                            // Calls that do not resolve to an element add no
                                            // dependency.
                                            var calledCodeUnit = RefactorTask.GetCodeUnitForReferenceAndOldProjectName(x.GetRef(), node.Call, RenameCommandContract.OldName);
                                            if (calledCodeUnit != null && calledCodeUnit.Element != null)
                                                dependencies.Add(calledCodeUnit.Element);
                                        }
                                    }

                                    dependencyGraph.Add(codeUnit, dependencies);
                                }
                            }

                            // Units with no dependencies are processed first. The query is copied
                            // into a list before the loop below removes entries from the
                            // dictionary; enumerating the live query while removing would fail.
                            var itemsProcessed = new List<Item>(dependencyGraph.Where(cu => cu.Value.Count == 0).Select(cu => cu.Key));

                            foreach (var item in itemsProcessed)
                            {
                                ((FbdGraph)item.GetDocument()).IncrementVersion(50, true);
                                dependencyGraph.Remove(item);
                            }

                            // The delegate is declared as null before it is assigned so that the
                            // lambda can call itself from inside the scheduled callback.
                            System.Action action = null;
                            action = () =>
                            {
                                if (dependencyGraph.Count > 0)
                                {
                                    // A unit is ready when every unit it calls is already
                                    // processed. For example, if A calls B, B calls C and C calls
                                    // nothing, then C is bumped at once, B is ready on the first
                                    // pass and A on the next.
                                    var readyItems = dependencyGraph.Where(cu => cu.Value.All(dependCu => itemsProcessed.Contains(dependCu)));
                                    bool isRecursion = false;
                                    // Defaults to all remaining units. This path is taken when
                                    // nothing is ready, for example with a call cycle or a
                                    // dependency that never enters itemsProcessed. In that case
                                    // everything left is bumped in one batch and the recursion
                                    // stops.
                                    var itemsToProcess = dependencyGraph.ToArray();

                                    if (readyItems.Count() > 0)
                                    {
                                        isRecursion = true;
                                        // Materialises the lazy query now, because the callback
                                        // later removes entries from dependencyGraph while the
                                        // batch is still referenced.
                                        itemsToProcess = readyItems.ToArray();
                                    }

                                    // Queues the batch on a background thread through the
                                    // post-compile manager, keyed by the project and the batch's
                                    // last unit. The callback bumps each unit, records it as
                                    // processed and drops it from the graph.
                                    PostCompileEventManager.AddActionBackgroundThread(proj, itemsToProcess.Last().Key, () =>
                                    {
                                        foreach (var v in itemsToProcess)
                                        {
                                            ((FbdGraph)v.Key.GetDocument()).IncrementVersion(50, true);
                                            itemsProcessed.Add(v.Key);
                                            dependencyGraph.Remove(v.Key);
                                        }

                                        // Re-enters only after a ready batch, so each wave is
                                        // scheduled after the previous wave has been applied. The
                                        // all-remaining fallback never recurses.
                                        if (isRecursion)
                                            action();

                                        return true;
                                    }, 500);
                                }
                            };

                            // Starts the first wave; when only leaves existed, the dictionary is
                            // already empty and nothing is scheduled.
                            action();
                        }
                        else
                        {
                            // Projects other than the renamed one have every FBD graph bumped with
                            // different arguments and without dependency ordering.
                            foreach (var codeUnit in codeUnits)
                            {
                                if (codeUnit.GetDocument() is FbdGraph graph)
                                    graph.IncrementVersion(0, false);
                            }
                        }
                    }
                })
            }, RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules.SolutionRules.ItemCommandCanExecutePredicate);

        #endregion

        #region CopyPaste
        
        /// <summary>
        /// Copy handler. It runs after targets are determined and tags copied FBD nodes so that the
        /// paste finalizers can find their metadata again.
        /// </summary>
        [CommandImplementation]
        static ICommand m_CopyPasteCommandImplementation = CommandFactory.CreateCompound<Tuple<IEnumerable<ICopyPaste>, System.Windows.IDataObject>>(
            BaseCommands.Copy,
            new CommandPartColl<Tuple<IEnumerable<ICopyPaste>, System.Windows.IDataObject>>()
            {
                 RC.When(CopyPasteCommandContract.TargetsDetermined),
                 CopyPasteCommandContract.OperationChecked,
                new System.Action<Tuple<IEnumerable<ICopyPaste>, System.Windows.IDataObject>>(parameter =>
                {
                    // GetUnwrappedTargets is queried lazily here and again for the links below, so
                    // it is evaluated on each enumeration.
                    var fbdNodes = CopyPasteCommandContract.GetUnwrappedTargets().OfType<FbdNode>();

                    // Used as a set for link-endpoint lookups. ToDictionary throws if the same
                    // node appears twice among the targets.
                    var nodesDictionary = fbdNodes.ToDictionary(x => x, x => x);

                    var fbdLinks = CopyPasteCommandContract.GetUnwrappedTargets().OfType<FbdLink>();


                    foreach (var node in fbdNodes)
                    {
                        // Nodes for which GetMetadata returns null get no tag and no child tags,
                        // so paste restores nothing for them.
                        var metadata = GetMetadata(node);

                        if (metadata != null)
                        {
                            // The metadata is kept in the command workspace under a fresh GUID
                            // string, and the node carries that GUID in CopyPasteTagProperty. The
                            // paste finalizer uses the GUID to look the metadata up again.
                            var key = Guid.NewGuid();
                            CommandContext.Current.Workspace.Add(key.ToString(), metadata);
                            CopyPasteTagProperty.Set(node, key);

                            var childrenMetadataTags = new ChildrenMetadataTags();

                            // Every nested variable below the node, at any depth, gets its own
                            // workspace entry. Each entry is recorded by field path so that paste
                            // can re-resolve it on the pasted node.
                            foreach (var flatChild in GetFlatChildren(node))
                            {
                                var subMetadata = flatChild.GetRef().GetMetadata();

                                if (subMetadata != null)
                                {
                                    var subKey = Guid.NewGuid();
                                    CommandContext.Current.Workspace.Add(subKey.ToString(), subMetadata);
                                    CopyPasteTagProperty.Set(flatChild, subKey);
                                    // Add throws if a field path repeats, ignoring case.
                                    childrenMetadataTags.Add(flatChild.FieldPath, subKey);
                                }
                            }

                            // Set even when it holds no entries; the paste finalizer skips empty
                            // tag sets.
                            CopyPasteChildTagProperty.Set(node, childrenMetadataTags);
                        }
                    }

                    // Links are eliminated from the copy unless both ends exist and both end nodes
                    // are among the copied nodes. This keeps the copy free of links that dangle.
                    CopyPasteCommandContract.SetEliminatedTargets(fbdLinks.Where(x => x.From == null || !nodesDictionary.ContainsKey(x.From.Node) || x.To == null || !nodesDictionary.ContainsKey(x.To.Node)));
                })
            }, x => true);

        /// <summary>
        /// Paste finalizer for whole code units. It remaps unresolved references in pasted FBD
        /// graphs from their source module to the module of the project they were pasted into.
        /// </summary>
        [CommandImplementation]
        static ICommand m_PasteCommand_FbdCuFinalizer = CommandFactory.CreateFinalizer<object>(BaseCommands.Paste, param =>
        {
            // "actedItems" is the workspace entry holding the items the paste produced. Without
            // it, or with a different type, this finalizer does nothing.
            if (CommandContext.Current.Workspace.TryGetValue("actedItems", out var actedObject) && actedObject is List<Item> actedItems)
            {
                var codeUnitCount = 0;
                var refactorDictionary = new CopyPasteVariableRefactorDictionary();

                for (int i = 0; i < actedItems.Count; i++)
                {
                    // Only code units that add at least one new mapping to the dictionary are
                    // counted.
                    if (actedItems[i].IsItem("codeunit") && refactorDictionary.AddCodeUnit(actedItems[i]))
                        codeUnitCount++;
                }

                // Remapping needs at least two contributing code units. A single pasted unit, or
                // none, returns here and leaves its graph as pasted.
                if (codeUnitCount <= 1)
                    return;

                for (int i = 0; i < actedItems.Count; i++)
                {
                    if (!actedItems[i].IsItem("codeunit"))
                        continue;

                    var codeUnit = actedItems[i];

                    // Only code units whose language property is "fbd" and whose document is an
                    // FbdGraph are rewritten.
                    if (CodeUnitProperties.CodeUnitLanguageTypeProperty.Get(codeUnit) != "fbd")
                        continue;

                    var graph = codeUnit.GetDocument() as FbdGraph;

                    if (graph == null)
                        continue;

                    bool changed = false;
                    var graphPorts = graph.Ports;

                    foreach (var node in graph.Nodes)
                    {
                        LibraryElementReference baseRef = null;
                        Item module = null;

                        var call = node.Call;
                        // Only unresolved call and variable references are looked up. A successful
                        // lookup replaces the reference and also yields baseRef and module, which
                        // are reused for the field type and ports below.
                        if (call != null && !call.IsResolved && refactorDictionary.TryGetRefactored(call, out var refactoredCall, out baseRef, out module))
                            node.Call = refactoredCall;

                        var variableRef = node.VariableRef;
                        if (variableRef != null && !variableRef.IsResolved && refactorDictionary.TryGetRefactored(variableRef, out var refactoredVariable, out baseRef, out module))
                            node.VariableRef = refactoredVariable;

                        var fieldDef = node.FieldDef;
                        if (fieldDef != null)
                        {
                            var fieldType = fieldDef.Type;
                            // An unresolved field type is looked up by itself only when neither
                            // the call nor the variable lookup produced a baseRef.
                            if (fieldType != null && !fieldType.IsResolved)
                            {
                                if (baseRef == null)
                                    refactorDictionary.TryGetRefactored(fieldType, out baseRef, out module);

                                if (baseRef != null)
                                {
                                    // The field definition is cloned and the node gets the clone,
                                    // so the original definition object keeps its old type.
                                    var newFieldDef = (FieldDefinition)fieldDef.Clone();
                                    newFieldDef.Type = baseRef;
                                    node.FieldDef = newFieldDef;
                                }
                            }
                        }

                        // Port variables are re-pointed only when this node's reference was
                        // remapped. They keep their own full names and take baseRef's module name.
                        if (baseRef != null)
                        {
                            foreach (var port in node.Ports)
                            {
                                var portVariable = port.Variable;

                                if (portVariable == null)
                                    continue;

                                if (portVariable is LibraryElementReference libraryReference)
                                {
                                    port.Variable = LibraryElementReference.Create(libraryReference.FullNameIdentifier, baseRef.ModuleName);
                                }
                                else if (portVariable is ExternalElementReference externalReference)
                                {
                                    var newReference = LibraryElementReference.Create(externalReference.FullNameIdentifier, baseRef.ModuleName);
                                    // External references are rebuilt around the re-pointed
                                    // library reference, using the module item returned by the
                                    // lookup.
                                    port.Variable = ExternalElementReference.Create(module, newReference);
                                }
                                else if (portVariable is ExpressionReference expressionReference)
                                {
                                    // For an expression port, only the inner reference is
                                    // re-pointed. The expression text and type are kept, and ports
                                    // whose inner reference is neither library nor external stay
                                    // unchanged.
                                    DeferredReference innerReference = null;

                                    if (expressionReference.Reference is LibraryElementReference innerLibraryReference)
                                        innerReference = LibraryElementReference.Create(innerLibraryReference.FullNameIdentifier, baseRef.ModuleName);

                                    if (expressionReference.Reference is ExternalElementReference innerExternalReference)
                                    {
                                        var newReference = LibraryElementReference.Create(innerExternalReference.FullNameIdentifier, baseRef.ModuleName);
                                        innerReference = ExternalElementReference.Create(module, newReference);
                                    }

                                    if (innerReference != null)
                                        port.Variable = ExpressionReference.Create(expressionReference.Expression, expressionReference.ExpressionType, RALROVO.SharkPLC.IDE.Definitions.FbdModel.ValidationHelpers.ExpressionValidation, innerReference);
                                }
                            }

                            changed = true;
                        }
                    }

                    // Graph-level ports go through the dictionary directly. Unlike node ports,
                    // they change only when their own reference is found in the map.
                    foreach (var port in graphPorts)
                    {
                        var portVariable = port.Variable;

                        if (portVariable != null && refactorDictionary.TryGetRefactored(portVariable, out var refactoredPort, out var portBaseRef, out var portModule))
                        {
                            port.Variable = refactoredPort;
                            changed = true;
                        }
                    }

                    if (changed)
                    {
                        // The handler holds the graph through a weak reference, so a graph
                        // collected before the change context ends is skipped.
                        var graphRef = new WeakReference<FbdGraph>(graph);

                        // Runs when the current change context is disposed, after the paste edits
                        // are complete. The undo history is cleared so the remapping cannot be
                        // undone on its own, and then the owning item is saved through the save
                        // task bundle.
                        ChangeContext.Current.Disposed += async context =>
                        {
                            if (!graphRef.TryGetTarget(out var changedGraph))
                                return;

                            changedGraph.ResetUndo();

                            var parent = changedGraph.Parent;

                            if (parent != null)
                                await SaveTask.Bundle.Build(new TaskBundleParameters(), new Item[] { parent }).InvokeAsync();
                        };
                    }
                }
            }
        });

        /// <summary>
        /// Paste finalizer for single nodes. It copies the metadata saved at copy time onto the
        /// pasted nodes, found through the tags that came along with them.
        /// </summary>
        [CommandImplementation]
        static ICommand m_PasteCommandFinalizer = CommandFactory.CreateFinalizer<object>(BaseCommands.Paste, param =>
        {
            // "actedNodes" lists the diagram nodes the paste created; only FBD nodes among them
            // are handled.
            if (CommandContext.Current.Workspace.TryGetValue("actedNodes", out var actedObject) && actedObject is List<RALROVO.Diagrams.Graphs.ILogicalNodeModel> actedNodes)
            {
                foreach (var node in actedNodes.OfType<FbdNode>())
                {
                    // An untagged node yields the string of Guid.Empty, which the copy handler
                    // never uses as a key, so the lookup below misses.
                    var key = CopyPasteTagProperty.Get(node).ToString();

                    if (CommandContext.Current.Workspace.ContainsKey(key))
                    {
                        var metadata = CommandContext.Current.Workspace[key] as Metadata;
                        var writableMetadata = node.GetMetadataWritable();

                        // DeepInto copies the stored metadata into the pasted node's writable
                        // metadata. Nodes that have no writable metadata are skipped.
                        if (writableMetadata != null)
                            RALROVO.ApplicationModel.Infrastructure.Document.Factory.Current.DeepInto(metadata, writableMetadata);
                    }

                    var childTags = CopyPasteChildTagProperty.Get(node);

                    if (childTags != null && childTags.Any())
                    {
                        var childMetadata = new Dictionary<string, Metadata>();

                        foreach (var tag in childTags)
                        {
                            // Tags whose workspace entry is missing or is not Metadata are
                            // dropped. The rest are keyed by field path for re-resolution on the
                            // pasted node.
                            if (CommandContext.Current.Workspace.TryGetValue(tag.Guid.ToString(), out var value) && value is Metadata)
                                childMetadata[tag.FieldPath] = value as Metadata;
                        }

                        TryPasteChildrenMetadata(node, childMetadata);
                    }
                }
            }
        });

        /// <summary>
        /// Guards m_Subscriptions and the once-only disposal of pending subscriptions in
        /// TryPasteChildrenMetadata.
        /// </summary>
        static readonly object m_SubscriptionsLocker = new object();

        /// <summary>
        /// Holds subscriptions for pasted nodes whose variable model is still unresolved, and keeps
        /// them reachable until they fire.
        /// </summary>
        static HashSet<IDisposable> m_Subscriptions = new HashSet<IDisposable>();

        /// <summary>
        /// Holds the workspace key of a copied node's own metadata.
        /// </summary>
        [ItemDefinition, Definition(typeof(FbdNode))]
        public static readonly SimplePropertyDefinition<Guid> CopyPasteTagProperty = new SimplePropertyDefinition<Guid>("CopyPasteTagProperty", flags: PropertyFlags.ExplicitlyCopiedAsReference | PropertyFlags.Invalidate | PropertyFlags.Scalar);

        /// <summary>
        /// Holds the workspace keys of a copied node's nested variables, by field path.
        /// </summary>
        [ItemDefinition, Definition(typeof(FbdNode))]
        public static readonly SimplePropertyDefinition<ChildrenMetadataTags> CopyPasteChildTagProperty = new SimplePropertyDefinition<ChildrenMetadataTags>("CopyPasteChildTagProperty", flags: PropertyFlags.ExplicitlyCopiedAsReference | PropertyFlags.Invalidate | PropertyFlags.Scalar);

        /// <summary>
        /// Serializable list of field-path-to-GUID pairs stored on a copied node. The list is
        /// created on first Add, and all readers treat a missing list as empty.
        /// </summary>
        [SerializationGuid("538803B6-05CF-45EB-81EE-F5DAAD1C2AE9")]
        public class ChildrenMetadataTags : IRalrovoSerializable, IEnumerable<ChildrenMetadataTags.ChildrenMetadataTag>
        {
            /// <summary>
            /// XML namespace under which entries and their attributes are read and written.
            /// </summary>
            private const string MetadataNamespace = "http://dev.vendor.example/metadata";

            private List<ChildrenMetadataTag> m_InnerCollection;

            public string DefaultName => GetType().FullName;

            public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

            public ChildrenMetadataTags()
            {

            }

            public void Add(string fieldPath, Guid guid)
            {
                if (m_InnerCollection == null)
                    m_InnerCollection = new List<ChildrenMetadataTag>();

                // Field paths must be unique, ignoring case. A repeat throws
                // IndexOutOfRangeException rather than overwriting the earlier entry.
                if (m_InnerCollection.Any(meta => string.Equals(meta.FieldPath, fieldPath, StringComparison.InvariantCultureIgnoreCase)))
                    throw new IndexOutOfRangeException();

                m_InnerCollection.Add(new ChildrenMetadataTag(fieldPath, guid));
            }

            public void ReadFrom(IReader reader)
            {
                // Replaces any existing entries. A missing list in the input yields an empty
                // collection rather than null.
                var readed = reader.ReadListOfObjects<ChildrenMetadataTag>(MetadataNamespace, "entries", "entry");

                if (readed != null)
                    m_InnerCollection = readed.ToList();
                else
                    m_InnerCollection = new List<ChildrenMetadataTag>(0);
            }

            public void WriteTo(IWriter writer)
            {
                // A collection that was never added to is written as an empty list.
                writer.WriteListOfObjects(MetadataNamespace, "entries", "entry", m_InnerCollection ?? Enumerable.Empty<ChildrenMetadataTag>());
            }

            public IEnumerator<ChildrenMetadataTag> GetEnumerator()
            {
                // Enumerates nothing when no entry was ever added.
                var collection = m_InnerCollection ?? Enumerable.Empty<ChildrenMetadataTag>();

                foreach (var item in collection)
                    yield return item;
            }

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

            [SerializationGuid("6D981A02-E7B1-4809-90C2-EBDB26B0E79F")]
            public class ChildrenMetadataTag : IRalrovoSerializable
            {
                string m_FieldPath;
                Guid m_Guid;

                public string FieldPath => m_FieldPath;

                public Guid Guid => m_Guid;

                public string DefaultName => GetType().FullName;

                public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

                public ChildrenMetadataTag(string fieldPath, Guid guid)
                {
                    // Rejects an empty field path or Guid.Empty with ArgumentNullException. The
                    // parameterless constructor exists for deserialization and leaves both fields
                    // unset.
                    if (string.IsNullOrEmpty(fieldPath) || guid.Equals(Guid.Empty))
                        throw new ArgumentNullException();

                    m_FieldPath = fieldPath;
                    m_Guid = guid;
                }

                public ChildrenMetadataTag()
                {

                }

                public void ReadFrom(IReader reader)
                {
                    // Missing attributes fall back to null and Guid.Empty, so a read entry can
                    // hold values that the checking constructor would reject.
                    m_FieldPath = reader.ReadValueAsAttribute(MetadataNamespace, nameof(FieldPath), defaultValue: (string)null);
                    m_Guid = reader.ReadValueAsAttribute(MetadataNamespace, nameof(Guid), defaultValue: Guid.Empty);
                }

                public void WriteTo(IWriter writer)
                {
                    writer.WriteValueAsAttribute(MetadataNamespace, nameof(FieldPath), m_FieldPath);
                    writer.WriteValueAsAttribute(MetadataNamespace, nameof(Guid), m_Guid);
                }

            }

        }

        /// <summary>
        /// Finds the metadata to copy for a node. Variable nodes, and field nodes inside a function
        /// block, use their variable model. Other field nodes use a library reference built from
        /// the code unit and field names. Any other node returns null.
        /// </summary>
        static LibraryModel.Metadata GetMetadata(this FbdNode node)
        {
            LibraryModel.Metadata metadata = null;

            if (node.VariableRef != null)
            {
                metadata = node.GetVariableModel().GetMetadata();
            }
            else if (node.FieldDef != null)
            {
                if (CodeUnitProperties.CodeUnitKindProperty.Get(node.CodeUnit) == CodeUnitKind.FunctionBlock)
                {
                    metadata = node.GetVariableModel().GetMetadata();
                }
                else
                {
                    // First throws if the code unit has no project ancestor.
                    var projectModuleName = node.CodeUnit.ParentsAndSelf().WhereIsItem("project").First().Get(CompilationProperties.ModuleNameProperty);

                    // Builds a name like Main.Counter for field Counter in code unit Main, using
                    // escaped names, in the project's module.
                    metadata = LibraryElementReference.Create(node.GetCodeUnitFullNameEscaped() + "." + node.FieldDef.FullNameEscaped, projectModuleName).GetMetadata();
                }
            }

            return metadata;
        }

        /// <summary>
        /// The node's metadata to write into, found as GetMetadata finds it to read (the pasted
        /// node's metadata).
        /// </summary>
        static LibraryModel.Metadata GetMetadataWritable(this FbdNode node)
        {
            if (node.VariableRef != null || (node.FieldDef != null && CodeUnitProperties.CodeUnitKindProperty.Get(node.CodeUnit) == CodeUnitKind.FunctionBlock))
                return node.GetVariableModel()?.GetMetadataWritable();
            if (node.FieldDef != null)
            {
                var projectModuleName = node.CodeUnit.ParentsAndSelf().WhereIsItem("project").First().Get(CompilationProperties.ModuleNameProperty);
                return LibraryElementReference.Create(node.GetCodeUnitFullNameEscaped() + "." + node.FieldDef.FullNameEscaped, projectModuleName).GetMetadataWritable();
            }
            // A node that is neither a variable nor a field has nothing to write into, so paste
            // leaves it unchanged.
            return null;
        }

        /// <summary>
        /// Yields every nested variable model under the node's resolved variable model. A null
        /// node, model or element yields nothing.
        /// </summary>
        private static IEnumerable<VariableModel> GetFlatChildren(FbdNode node)
        {
            if (node == null)
                yield break;

            var model = node.GetVariableModel();

            if (model == null)
                yield break;

            var element = model.Element;

            if (element == null)
                yield break;

            foreach (var flatChild in GetFlatChildren(element))
                yield return flatChild;
        }

        /// <summary>
        /// Depth-first, parent before children. For a struct with field A, which holds X, and field
        /// B, the order is A, X, B.
        /// </summary>
        private static IEnumerable<VariableModel> GetFlatChildren(VariableModel model)
        {
            if (model != null)
            {
                foreach (var child in model.Children.OfType<VariableModel>())
                {
                    yield return child;

                    foreach (var c in GetFlatChildren(child))
                        yield return c;
                }
            }
        }

        /// <summary>
        /// Writes saved child metadata into the pasted node's nested variables. This happens at
        /// once if the variable model is resolved, otherwise once it resolves.
        /// </summary>
        private static void TryPasteChildrenMetadata(FbdNode node, Dictionary<string, Metadata> childMetadata)
        {
            if (node == null)
                return;

            if (childMetadata == null || !childMetadata.Any())
                return;

            var modelRef = node.GetVariableModel();

            if (modelRef == null)
                return;

            if (modelRef.IsResolved)
            {
                PasteChildrenMetadata(modelRef.Element, childMetadata);
            }
            else
            {
                IDisposable subscription = null;
                // Subscribes to IsResolved changes. The subscription is disposed on the first
                // change that brings an element, and the writing is posted to the UI context.
                subscription = modelRef.AddPropertyChangedHandler(refer =>
                {
                    // A change raised before AddPropertyChangedHandler has returned and been
                    // assigned is ignored here.
                    if (subscription == null)
                        return;

                    var model = refer.Element;

                    if (model != null)
                    {
                        bool resolved = false;

                        // Under the lock, only the first resolving call finds the subscription
                        // non-null. Later or concurrent calls see null and do nothing, so the
                        // metadata is written at most once.
                        lock (m_SubscriptionsLocker)
                        {
                            if (subscription != null)
                            {
                                m_Subscriptions.Remove(subscription);
                                subscription.Dispose();
                                subscription = null;
                                resolved = true;
                                // Dropping the captured reference releases the model reference
                                // once it is no longer needed.
                                modelRef = null;
                            }
                        }

                        if (resolved)
                        {
                            // The write is posted to the UI context with the resolved model as
                            // state.
                            GlobalContext.UIContext.Post(state =>
                            {
                                if (state is VariableModel module)
                                    PasteChildrenMetadata(module, childMetadata);
                            }, model);
                        }
                    }


                }, nameof(RALROVO.SharkPLC.IDE.Definitions.CodeModel.VariableModelReference.IsResolved));

                // Keeps the subscription alive in the static set until it fires.
                m_Subscriptions.Add(subscription);
            }
        }

        private static void PasteChildrenMetadata(VariableModel element, Dictionary<string, Metadata> childMetadata)
        {
            foreach (var subData in childMetadata)
            {
                // Each field path is resolved relative to the element's full name and module.
                // Paths that do not resolve, or that have no writable metadata, are skipped.
                var reference = VariableModelReference.Create(element.GetFullNameIdent().AsCompound(), subData.Key, element.ModuleName);
                if (reference != null && reference.IsResolved)
                {
                    var subMetadata = reference.GetMetadataWritable();
                    if (subMetadata != null)
                        RALROVO.ApplicationModel.Infrastructure.Document.Factory.Current.DeepInto(subData.Value, subMetadata);
                }
            }
        }

        /// <summary>
        /// Maps full names of items declared in pasted code units to references in the target
        /// project's module, together with that project item. It is filled once per paste and then
        /// queried for every unresolved reference.
        /// </summary>
        class CopyPasteVariableRefactorDictionary
        {
            struct RefWithModule
            {
                public LibraryElementReference Reference;
                public Item Module;
            }

            /// <summary>
            /// Keyed by full-name identifier only, so entries from different modules that share a
            /// full name map to one target.
            /// </summary>
            Dictionary<IIdentifier, RefWithModule> m_RefactorDictionary;

            public CopyPasteVariableRefactorDictionary()
            {
                m_RefactorDictionary = new Dictionary<IIdentifier, RefWithModule>();
            }

            public bool TryGetRefactored(LibraryElementReference original, out LibraryElementReference refactored, out Item module)
            {
                if (m_RefactorDictionary.TryGetValue(original.FullNameIdentifier, out var refWithModule))
                {
                    refactored = refWithModule.Reference;
                    module = refWithModule.Module;

                    // A reference that already equals its mapped target reports no change.
                    if (original.Equals(refactored))
                        return false;

                    return true;
                }
                else
                {
                    refactored = null;
                    module = null;
                    return false;
                }
            }

            /// <summary>
            /// Adds mappings for one code unit and returns true when at least one new entry was
            /// added. Existing keys are never overwritten, so the first code unit that adds a name
            /// decides its target.
            /// </summary>
            public bool AddCodeUnit(Item codeUnit)
            {
                var project = codeUnit.ParentsFirstOrDefault("project");
                var moduleName = CompilationProperties.ModuleNameProperty.Get(project);
                var count = 0;

                var declaredItems = BaseComamndImplItem.CopyPasteCodeUnitDeclaredItemsProperty.Get(codeUnit);

                if (declaredItems != null)
                {
                    for (int i = 0; i < declaredItems.Count; i++)
                    {
                        // Only declared items from another module are remapped. For example, an
                        // item from module M1 pasted into a project with module M2 maps to the
                        // same full name in M2; items already in M2, compared ignoring case, are
                        // skipped.
                        if (!string.Equals(declaredItems[i].ModuleName, moduleName, StringComparison.InvariantCultureIgnoreCase) && !m_RefactorDictionary.TryGetValue(declaredItems[i].FullNameIdentifier, out var refWithModule))
                        {
                            m_RefactorDictionary[declaredItems[i].FullNameIdentifier] = new RefWithModule()
                            {
                                Reference = LibraryElementReference.Create(declaredItems[i].FullNameIdentifier, moduleName),
                                Module = project
                            };
                            count++;
                        }
                    }
                }
                else
                {
                    // Without a recorded declared-items list, the unit's own declaration reference
                    // is mapped to itself. This still counts toward the two-unit threshold, but
                    // TryGetRefactored reports no change for it.
                    var refer = CodeUnitProperties.DeclarationReference.Get(codeUnit);

                    if (!m_RefactorDictionary.TryGetValue(refer.FullNameIdentifier, out var refWithModule))
                    {
                        m_RefactorDictionary[refer.FullNameIdentifier] = new RefWithModule()
                        {
                            Reference = refer,
                            Module = project
                        };

                        count++;
                    }
                }

                return count > 0;
            }

            /// <summary>
            /// Dispatches on the reference kind and rebuilds the same kind around the remapped
            /// library reference. Reference kinds not listed below return false with all outputs
            /// null.
            /// </summary>
            public bool TryGetRefactored(DeferredReference reference, out DeferredReference refactored, out LibraryElementReference baseRef, out Item module)
            {
                refactored = null;
                baseRef = null;
                module = null;

                // Scoped variable references are never remapped.
                if (reference is ScopedVariableReference)
                {
                    return false;
                }
                else if (reference is LibraryElementReference)
                {
                    if (TryGetRefactored((LibraryElementReference)reference, out baseRef, out module))
                    {
                        refactored = baseRef;
                        return true;
                    }
                    return false;
                }
                else if (reference is ExternalElementReference)
                {
                    if (TryGetRefactored(((ExternalElementReference)reference).Reference, out baseRef, out module))
                    {
                        refactored = ExternalElementReference.Create(module, baseRef);
                        return true;
                    }
                    return false;
                }
                else if (reference is ExpressionReference)
                {
                    var expRef = (ExpressionReference)reference;

                    var refer = expRef.Reference;

                    // The inner reference is remapped recursively, and the expression is rebuilt
                    // with the same text and type around the result.
                    if (TryGetRefactored(refer, out var derefactored, out baseRef, out module))
                    {
                        refactored = ExpressionReference.Create(expRef.Expression, expRef.ExpressionType, RALROVO.SharkPLC.IDE.Definitions.FbdModel.ValidationHelpers.ExpressionValidation, derefactored);
                        return true;
                    }
                    return false;
                }

                return false;
            }

        }

        #endregion

        #region Delete

        [CommandImplementation]
        static ICommand m_DeleteCommandImplementation = CommandFactory.CreateCompound<IDeletable>("ISelectable",
            BaseCommands.Delete,
            new ContractCommandPartColl<IDeletable, object>()
            {
                 DeleteCommandContract.TargetsDetermined,
                new System.Action<IEnumerable<IDeletable>, object>((x, parameter) =>
                {

                }),
                RC.When(DeleteCommandContract.OperationChecked),
                DeleteCommandContract.DataChecked,
                new System.Action<IEnumerable<IDeletable>, object>((x, parameter) =>
                {

                })
                }, (x, parameter) => true);

        #endregion

        #region Global Search

        /// <summary>
        /// Global search handler. After the scope step, it searches node display names and note
        /// titles and texts in every FBD code unit within the scope.
        /// </summary>
        [CommandImplementation]
        static ICommand m_GlobalSearchCommandImplementation = CommandFactory.CreateCompound<object>(BaseCommands.GlobalSearch,
                new CommandPartColl<object>()
                   {
                       RC.When(GlobalSearchCommandContract.Dialog_0),
                       GlobalSearchCommandContract.Scope_1,
                       new System.Action<object>( _ =>
                       {

                           if (CommandContext.Current.IsCanceled())
                           {
                               // Collects the distinct parent projects of the FBD node, note and
                               // link views in the current UI selection.
                               var targets = RALROVO.ApplicationModel.Infrastructure.GlobalContext.LookupManager.
                                     UIContextLookup["ISelectable"].
                                     OfType<RALROVO.SharkPLC.IDE.Views.FbdEditor.NodeView>().
                                     Select(x => x.WrappedItem.Graph.ParentProject).Concat(
                                RALROVO.ApplicationModel.Infrastructure.GlobalContext.LookupManager.
                                     UIContextLookup["ISelectable"].
                                     OfType<RALROVO.SharkPLC.IDE.Views.FbdEditor.NoteView>().
                                     Select(x => x.WrappedItem.Graph.ParentProject)).Concat(
                                RALROVO.ApplicationModel.Infrastructure.GlobalContext.LookupManager.
                                     UIContextLookup["ISelectable"].
                                     OfType<RALROVO.SharkPLC.IDE.Views.FbdEditor.LinkView>().
                                     Select(x => x.WrappedItem.Graph.ParentProject)).Distinct().ToList();

                               if (targets.Count > 0)
                               {
                                   // Only the first collected project is added to the scope, and
                                   // only when the command parameter is null.
                                   if (_ == null)
                                   {
                                       GlobalSearchCommandContract.SearchScope.Add(targets[0]);
                                   }
                               }
                           }
                       }),
                       RC.When(GlobalSearchCommandContract.ScopeCheck_2),
                       GlobalSearchCommandContract.Search_3,
                       new System.Action<object>( _ =>
                       {

                           if (!CommandContext.Current.IsCanceled())
                           {
                               // Includes the scope items themselves and all their descendants.
                               // Every code unit whose language property is "fbd" is cast to
                               // FbdGraph, and the cast throws if its document is another type.
                               var codeUnitItems = GlobalSearchCommandContract.SearchScope.OfType<RALROVO.ApplicationModel.Infrastructure.Document.Item>().
                                                              SelectMany(x => x.DescendantsAndSelf()).OfType<RALROVO.ApplicationModel.Infrastructure.Document.Item>().Where(x => x.IsItem("codeunit") && x.Get(RALROVO.SharkPLC.IDE.Definitions.ProjectModel.CodeUnitProperties.CodeUnitLanguageTypeProperty) == "fbd").Select(x => (FbdGraph)x.GetDocument()).ToArray();


                               foreach (var fbGraph in codeUnitItems)
                               {
                                   // FindAllByInfo receives the cancellation check as a callback,
                                   // so a long search can stop partway through a graph.
                                   foreach (var node in BaseCommandsImplGlobalSearch.FindAllByInfo(fbGraph.Nodes, x => x.GetDisplayName(), () => CommandContext.Current.IsCanceled()))
                                   {

                                       GlobalSearchCommandContract.Results.Add(
                                            new GlobalSearchResult()
                                            {
                                                ScopeTypeText = GT._("FB Diagram"),
                                                SourceObjectName = node.GetDisplayName(),
                                                SourceObject = node,
                                                SourceItem = fbGraph.Parent,
                                                SourceObjectType = GT._("FBD Node"),
                                                Path = BaseCommandsImplGlobalSearch.GetItemPath(fbGraph.Parent)
                                            }
                                        );
                                   }

                                   // Cancellation is also checked between the node and note passes
                                   // and stops the remaining graphs.
                                   if (CommandContext.Current.IsCanceled())
                                       break;

                                   // Notes matching by title and by text are merged, and Distinct
                                   // keeps a note that matches both from being listed twice.
                                   foreach (var note in BaseCommandsImplGlobalSearch.FindAllByInfo(fbGraph.Notes, x => x.GetTitle(), () => CommandContext.Current.IsCanceled()).
                                       Concat(BaseCommandsImplGlobalSearch.FindAllByInfo(fbGraph.Notes, x => x.GetText(), () => CommandContext.Current.IsCanceled())).Distinct())
                                   {

                                       GlobalSearchCommandContract.Results.Add(
                                            new GlobalSearchResult()
                                            {
                                                ScopeTypeText = GT._("FB Diagram"),
                                                SourceObjectName = note.GetTitle(),
                                                SourceObject = note,
                                                SourceItem = fbGraph.Parent,
                                                SourceObjectType = GT._("FBD Note"),
                                                Path = BaseCommandsImplGlobalSearch.GetItemPath(fbGraph.Parent)
                                            }
                                        );

                                   }
                               }
                           }
                       }),
                },
                x => true);

        /// <summary>
        /// Shows a search result: it opens the editor for the result's item and then routes the
        /// found node or note to the editor's own show-result command.
        /// </summary>
        [CommandImplementation]
        static ICommand m_ShowGlobalSearchResultCommandImplementation = new RoutedCommandModel<GlobalSearchResult>(BaseCommands.ShowGlobalSearchResult,
                     async result =>
                     {
                         // Results whose item document is not an FBD graph are ignored by this
                         // handler.
                         if (result.SourceItem.GetDocument() is FbdGraph)
                         {
                             // The editor is opened and awaited first, so that TryGetEditor below
                             // can find it.
                             await result.SourceItem.Invoke(SolutionItemCommands.OpenEditor, null);

                             if (result.SourceObject != null)
                             {
                                 if (result.SourceObject is FbdNode || result.SourceObject is FbdNote)
                                 {
                                     // Other source object types stop after the editor is opened.
                                     var graph = OpenEditorCommandContract.TryGetEditor(result.SourceItem) as RALROVO.ApplicationModel.ICommandable;

                                     // Finds the editor's attached routed command for
                                     // FbdEditorCommands.ShowGlobalSearchResult; First throws if
                                     // the editor exposes no such command.
                                     var cmd = (ICommand)GlobalContext.LookupManager.GetLookup(graph, true)["ICommandable"].OfType<RALROVO.ApplicationModel.Infrastructure.IRoutedCommandAttacheable>().First(r => r.Command == RALROVO.SharkPLC.IDE.Definitions.Commands.FbdEditorCommands.ShowGlobalSearchResult);
                                     if (cmd.CanExecute(result.SourceObject))
                                     {
                                         cmd.Execute(result.SourceObject);
                                     }
                                 }
                             }

                         }
                     }, RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules.SolutionRules.GlobalSolutionCommandCanExecuteAnyModePredicate);

        #endregion
    }
}
