/*
 * Registers the copy, paste and delete command parts and finalizers for project items, plus the
 * properties they use to carry data from copy to paste. On copy, each codeunit among the targets
 * and their descendants gets stamped with its declared library elements, a GUID key to its
 * metadata in the command context workspace, per-child key tuples and its document file as base64
 * text. A copy finalizer then clears those stamps on the source items. On paste, parts trim the
 * targets and data, one finalizer looks the workspace metadata back up by key and schedules a
 * clone after compilation, and another finalizer keeps pasted datapoints tied to their pasted
 * group if the group's name changes. Delete parts ask for confirmation when configurations are
 * selected and drop targets nested inside other targets.
 */
using System;
using System.Linq;
using RALROVO.ApplicationModel;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Input;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using RALROVO.Controls.Wpf;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.SharkPLC.IDE.Controls;
using RALROVO.Core.Gettext;
using RALROVO.Core.Persistence.SerializationHelpers;
using RALROVO.Core.Nt.Collections;
using RALROVO.SharkPLC.ImageParser.Utilities;
using RALROVO.Core;
using RALROVO.SharkPLC.Compiler.Utilities;
using STLib = RALROVO.SharkPLC.Compiler.STLib;
using MessageBox = RALROVO.SharkPLC.IDE.Controls.MessageBox;
using MessageBoxButton = RALROVO.Controls.Wpf.MessageBoxButton;


namespace RALROVO.SharkPLC.IDE.Definitions
{
    public static class BaseComamndImplItem
    {
        #region CodeUnitCopyPasteImplementation

        /// <summary>
        /// Copy part that runs in the OperationChecked stage once targets are determined. It
        /// records everything the paste finalizer later needs to rebuild a codeunit's metadata and
        /// document.
        /// </summary>
        [CommandImplementation]
        static ICommand m_CopyPasteCommandImplementation_CodeunitCopyMetadata =
            CommandFactory.CreateCompound(
                BaseCommands.Copy,
                new CommandPartColl<Tuple<IEnumerable<ICopyPaste>, IDataObject>>
                {
                        RC.When(CopyPasteCommandContract.TargetsDetermined),
                        CopyPasteCommandContract.OperationChecked,
                        {
                            parameter =>
                            {
                                // Targets are flattened with their descendants, so a codeunit
                                // inside a selected folder is also processed. A codeunit selected
                                // together with one of its ancestors is visited once per such
                                // selection.
                                foreach (object codeUnit in
                                    CopyPasteCommandContract
                                        .GetUnwrappedTargets()
                                        .OfType<Item>()
                                        .SelectMany(x => x.DescendantsAndSelf())
                                        .WhereIsItem("codeunit"))
                                {
                                    // Without a compilation unit or library, the declared-items
                                    // step is skipped, but the metadata and file steps below still
                                    // run.
                                    var cu = CompilationProperties.CompilationUnitProperty.Get(codeUnit);
                                    if (cu != null)
                                    {
                                        STLib.Library library = cu.Library;
                                        if (library != null)
                                        {
                                            List<LibraryElementReference> declaredItems = new List<LibraryElementReference>();
                                            // Collects references to programs, types, callables
                                            // and variables under the default namespace (see
                                            // FindDeclaredItems).
                                            FindDeclaredItems(library.DefaultNamespace, declaredItems);
                                            // Only a non-empty list is stored; an empty result
                                            // leaves the property as it was.
                                            if (declaredItems.Count > 0)
                                            {
                                                PersistentList<LibraryElementReference> persistentDeclaredItems =
                                                    new PersistentList<LibraryElementReference>();
                                                persistentDeclaredItems.AddRange(declaredItems);
                                                CopyPasteCodeUnitDeclaredItemsProperty.Set(codeUnit,
                                                    persistentDeclaredItems);
                                            }
                                        }
                                    }
                                    IModuleScopedReference codeunitReference = codeUnit
                                        .Get(CodeUnitProperties.DeclarationReference)
                                        .GetModuleScopedRef();

                                    // This is the metadata the paste finalizer later passes to the
                                    // clone.
                                    Metadata dataPath = codeunitReference.GetMetadata();
                                    // When the codeunit has no metadata, its tag stays Guid.Empty
                                    // and nothing is added to the workspace. Children below are
                                    // then tagged with Guid.Empty as their first half.
                                    Guid dataPathTag = Guid.Empty;
                                    if (dataPath != null)
                                    {
                                        // A new GUID per copy keeps workspace keys apart, and its
                                        // string form is the key the paste finalizer reads back
                                        // through CopyPasteMetadataTagProperty.
                                        dataPathTag = Guid.NewGuid();
                                        CommandContext.Current.Workspace.Add(dataPathTag.ToString(), dataPath);
                                        CopyPasteMetadataTagProperty.Set(codeUnit, dataPathTag);
                                    }

                                    if (codeunitReference.Element != null)
                                    {
                                        // Each child that has metadata stores it under its own new
                                        // GUID. The child is then tagged with (codeunit tag, child
                                        // key), so paste can find the children of one codeunit by
                                        // comparing Item1. For example, codeunit tag A and two
                                        // children give tuples (A, B) and (A, C), with B and C as
                                        // workspace keys.
                                        IReadOnlyList<STLib.LibraryElement> children = ((STLib.LibraryElement)codeunitReference.Element).Children;
                                        if (children != null)
                                        {
                                            foreach (var child in children)
                                            {
                                                if (child.GetRef().GetMetadata() != null)
                                                {
                                                    Guid childId = Guid.NewGuid();
                                                    CommandContext.Current.Workspace.Add(childId.ToString(),
                                                        child.GetRef().GetMetadata());
                                                    CopyPasteChildMetadataTagProperty.Set(
                                                        child,
                                                        new Tuple<Guid, Guid>(dataPathTag, childId));
                                                }
                                            }
                                        }
                                    }

                                    var cuStreamDirectory =
                                        ItemProperties.NearestDefinitionStreamDirectoryProperty.Get(codeUnit);
                                    var cuStreamPath = ItemProperties.DocumentStreamPathProperty.Get(codeUnit);

                                    // The document path is the nearest definition stream directory
                                    // joined with the relative stream path. Both must be non-empty
                                    // and the file must exist, or no content is stored.
                                    if (!string.IsNullOrEmpty(cuStreamDirectory) &&
                                        !string.IsNullOrEmpty(cuStreamPath))
                                    {
                                        var filePath = new FileInfo(Path.Combine(cuStreamDirectory, cuStreamPath));
                                        if (filePath.Exists)
                                        {
                                            // The file is opened for reading and the stream is
                                            // handed to the callback, which does nothing when it
                                            // receives a null stream.
                                            FileAccessLock.PerformActionSafe(filePath,
                                                fs =>
                                                {
                                                    if (fs != null)
                                                    {
                                                        // The text is re-encoded as UTF-8 and stored as
                                                        // base64, so the property holds plain ASCII. For
                                                        // example, the text "ab" becomes bytes 61 62 and
                                                        // then "YWI=".
                                                        using var sr = new StreamReader(fs);
                                                        CopyPasteCodeUnitFileContentProperty
                                                            .Set(codeUnit, Convert.ToBase64String(
                                                                Encoding.UTF8.GetBytes(sr.ReadToEnd())));
                                                    }
                                                },
                                                FileMode.Open, FileAccess.Read, null, null);
                                        }
                                    }
                                }
                            }
                        }
                },
                _ => true
            );

        /// <summary>
        /// Recursive walk that only starts from a Namespace or Program; any other element adds
        /// nothing. Namespaces are walked but not added, programs are added and then walked, and
        /// types, callables and variables are added as leaves. Other kinds are ignored. Example: a
        /// namespace N holding program P with variable v, followed by a type T, yields [P, v, T].
        /// </summary>
        private static void FindDeclaredItems(STLib.LibraryElement ns, List<LibraryElementReference> declaredItems)
        {
            if (ns is not (RALROVO.SharkPLC.Compiler.STLib.Namespace or RALROVO.SharkPLC.Compiler.STLib.Program))
                return;

            foreach (var el in ns.Children)
            {
                // Program is tested before the callable check, so a program is always walked into
                // rather than treated as a leaf.
                if (el is RALROVO.SharkPLC.Compiler.STLib.Namespace) FindDeclaredItems(el, declaredItems);
                else if (el is RALROVO.SharkPLC.Compiler.STLib.Program)
                {
                    declaredItems.Add(el.GetRef());
                    FindDeclaredItems(el, declaredItems);
                }

                else if ((el is RALROVO.SharkPLC.Compiler.STLib.Type || el is RALROVO.SharkPLC.Compiler.STLib.ICallable ||
                          el is RALROVO.SharkPLC.Compiler.STLib.Variable))
                    declaredItems.Add(el.GetRef());
            }


        }

        /// <summary>
        /// Keeps only the topmost items: an item is dropped when it equals, or descends from, an
        /// item already kept. Sorting by ancestor count puts shallower items first, so parents are
        /// kept before their children are tested. Example: folder F at depth 1, codeunit C inside F
        /// at depth 2, and item X at depth 1 keep F and X, put C in eliminated, and set isChange.
        /// </summary>
        private static IEnumerable<Item> EliminateItemsDuplicates(IEnumerable<Item> sourceData,
            out IEnumerable<Item> eliminated, out bool isChange)
        {
            isChange = false;
            // sourceData is enumerated several times (two counts and the sort), so a lazy query is
            // re-run each time. The counts only size the lists.
            List<Item> keptItems = new List<Item>(sourceData.Count());
            List<Item> removedItems = new List<Item>(sourceData.Count());

            Item[] orderedItems = sourceData.OrderBy(item => item.Parents().Count()).ToArray();
            foreach (Item orderedItem in orderedItems)
            {
                // DescendantsAndSelf includes the item itself, so a repeated item is also removed.
                if (!keptItems.Any(item => item.DescendantsAndSelf().Any(descendant => descendant.Equals(orderedItem))))
                {
                    keptItems.Add(orderedItem);
                }
                else
                {
                    removedItems.Add(orderedItem);
                    isChange = true;
                }
            }

            eliminated = removedItems;
            if (!isChange)
            {
                // With nothing removed, the original sequence is returned as is, in its original
                // order. Otherwise the kept items come back in depth order.
                return sourceData;
            }

            return keptItems;
        }



        /// <summary>
        /// Copy finalizer that resets the stamps the copy part set on the source codeunits and
        /// their children. Workspace entries are left in place.
        /// </summary>
        [CommandImplementation]
        static ICommand m_CopyCommandFinalizer_CodeunitCopyMetadata =
            CommandFactory.CreateFinalizer(BaseCommands.Copy,
                (object param) =>
                {
                    foreach (object cp in CopyPasteCommandContract.GetUnwrappedTargets()
                        .OfType<Item>()
                        .SelectMany(x => x.DescendantsAndSelf())
                        .WhereIsItem("codeunit"))
                    {
                        IModuleScopedReference codeunitReference =
                            cp.Get(CodeUnitProperties.DeclarationReference).GetModuleScopedRef();
                        if (codeunitReference.Element != null)
                        {
                            foreach (STLib.LibraryElement child in ((STLib.LibraryElement)codeunitReference.Element).Children)
                            {
                                // TryGetExistingRef only looks at references that already exist,
                                // and only children whose metadata is present have their tag
                                // cleared.
                                if (child.TryGetExistingRef(out var childReference) &&
                                    childReference.GetMetadata() != null)
                                {
                                    CopyPasteChildMetadataTagProperty.Set(child,
                                        null);
                                }
                            }
                        }

                        // Null content, a Guid.Empty tag and a null list are the same values a
                        // codeunit has when copy stored nothing.
                        CopyPasteCodeUnitFileContentProperty.Set(cp, null);
                        CopyPasteMetadataTagProperty.Set(cp, Guid.Empty);
                        CopyPasteCodeUnitDeclaredItemsProperty.Set(cp, null);
                    }
                }
            );


        /// <summary>
        /// Paste part that keeps one target per parent: targets are grouped by parent Item and the
        /// first in each group survives. The rest are reported as eliminated. Example: A and B
        /// under folder F and C under folder G leave A and C, with B eliminated. Targets without a
        /// parent share the null group.
        /// </summary>
        [CommandImplementation]
        static ICommand m_CopyPasteCommandImplementation_ItemPaste =
            CommandFactory.CreateCompound(BaseCommands.Paste,
                new CommandPartColl<Tuple<IEnumerable<ICopyPaste>, IDataObject>>
                {
                    RC.When(CopyPasteCommandContract.TargetsDetermined),
                    CopyPasteCommandContract.OperationChecked,
                    {
                        (parameter) =>
                        {
                            IEnumerable<Item> uncheckedTargets = CopyPasteCommandContract.GetUnwrappedTargets()
                                .OfType<Item>();

                            // finalTargets is lazy; Except consumes it when ToArray runs.
                            IEnumerable<Item> finalTargets = uncheckedTargets
                                .GroupBy(x => (Item)x.Parent)
                                .Select(g =>
                                {
                                    return g.First();
                                });

                            CopyPasteCommandContract.SetEliminatedTargets(
                                uncheckedTargets.Except(finalTargets).ToArray());
                        }
                    }
                },
                _ => true
            );

        [CommandImplementation] static ICommand m_PasteCommandFinalizer_CodeunitPasteMetadata =
            CommandFactory.CreateFinalizer(BaseCommands.Paste,
                (object param) =>
                {
                    //This is handled here because if codeunit is Alias named, copy meta must be done after naming with final codeunit name

                    if (CommandContext.Current.Workspace.TryGetValue("actedItems", out object acteditemso) &&
                        acteditemso is List<Item> actedItemsList)
                    {
                        foreach (Item targetCodeunit in actedItemsList.OfType<Item>()
                                     .SelectMany(x => x.DescendantsAndSelf())
                                     .WhereIsItem("codeunit"))
                        {
                            // The pasted codeunit carries the tag stamped at copy time. A codeunit
                            // whose key is not in the workspace is skipped, and its tags are left
                            // untouched.
                            Guid dataPath = CopyPasteMetadataTagProperty.Get(targetCodeunit);
                            string dataPathKey = dataPath.ToString();

                            if (CommandContext.Current.Workspace.ContainsKey(dataPathKey))
                            {
                                // The as-cast gives null if the key holds something other than
                                // Metadata, and that null is what reaches the clone.
                                Metadata metadata =
                                    CommandContext.Current.Workspace[dataPathKey] as Metadata;

                                List<Metadata> originalChildrenMetadata = new List<Metadata>();
                                // Scans every workspace value for Metadata whose target element is
                                // a library element tagged with this codeunit's key in Item1. This
                                // gathers the child metadata stored at copy time.
                                foreach (var idKey in CommandContext.Current.Workspace.Keys)
                                {
                                    if (CommandContext.Current.Workspace[idKey] is Metadata childMetadata)
                                    {
                                        if (childMetadata.Target != null && childMetadata.Target.Element != null &&
                                            childMetadata.Target.Element is STLib.LibraryElement le)
                                        {
                                            var childMetaKey =
                                                CopyPasteChildMetadataTagProperty.Get(
                                                    childMetadata.Target.Element);
                                            if (childMetaKey != null && childMetaKey.Item1 == dataPath)
                                            {
                                                originalChildrenMetadata.Add(childMetadata);
                                            }
                                        }
                                    }
                                }

                                // The stamps are cleared on the pasted codeunit and its children
                                // so they are not kept with the new item.
                                CopyPasteCodeUnitFileContentProperty.Set(targetCodeunit,
                                    null);
                                CopyPasteMetadataTagProperty.Set(targetCodeunit,
                                    Guid.Empty);

                                IModuleScopedReference codeunitReference = targetCodeunit
                                    .Get(CodeUnitProperties.DeclarationReference).GetModuleScopedRef();
                                if (codeunitReference.Element != null)
                                {
                                    IReadOnlyList<STLib.LibraryElement> children = ((STLib.LibraryElement)codeunitReference.Element).Children;
                                    if (children != null)
                                    {
                                        foreach (var child in children)
                                        {
                                            if (child.GetRef().GetMetadata() != null)
                                            {
                                                CopyPasteChildMetadataTagProperty.Set(
                                                    child,
                                                    null);
                                            }
                                        }
                                    }
                                }

                                // Schedules the clone on a background thread after the containing
                                // project compiles. The captured metadata and list are locals of
                                // this iteration, so each action sees only its own codeunit's
                                // data. A pasted child is matched to original metadata by
                                // comparing the last segment of the original reference's full name
                                // with the child's name. For example, Lib.CU.Foo matches a child
                                // named Foo; the first match wins, and no match gives null.
                                PostCompileEventManager.AddActionBackgroundThread(
                                    targetCodeunit.ParentsFirstOrDefault("project"),
                                    targetCodeunit,
                                    () => { return ProjectModelRules.CodeUnitCloneMetadata(metadata, targetCodeunit, (targetChild) => originalChildrenMetadata.FirstOrDefault(m => m.Target != null && m.Target is LibraryElementReference lRef && lRef.FullNameIdentifier.Value.Last().AsIdentifier(false).Equals(targetChild.NameIdentifier)), false); },
                                    0);
                            }
                        }
                    }
                }
            );


        /// <summary>
        /// Paste data part on the "ISelectable" contract that removes pasted items nested inside
        /// other pasted items. Entries that are not Items never reach the helper. When an update
        /// happens, the new data holds only the kept Items that implement IRalrovoSerializable.
        /// </summary>
        [CommandImplementation]
        static ICommand m_CopyPasteCommandImplementation2 =
            CommandFactory.CreateCompound<ICopyPaste,
                Tuple<IEnumerable<ICopyPaste>, IDataObject>>
            ("ISelectable",
                BaseCommands.Paste, new ContractCommandPartColl<ICopyPaste,
                    Tuple<IEnumerable<ICopyPaste>, IDataObject>>
                {
                    RC.When(CopyPasteCommandContract.CopyPasteDataPrepared),
                    CopyPasteCommandContract.DataChecked,
                    {
                        (_targets, _parameter) =>
                        {
                            var changed = false;
                            IEnumerable<Item> eliminated = null;
                            IEnumerable<Item> processedData =
                                EliminateItemsDuplicates(
                                    CopyPasteCommandContract.GetCopyPasteData().OfType<Item>(),
                                    out eliminated, out changed);

                            if (changed)
                            {
                                CopyPasteCommandContract.UpdateCopyPasteData(processedData.OfType<IRalrovoSerializable>()
                                    .ToArray());
                            }
                        }
                    }
                },
                (_targets, _parameter) => true
            );

        /// <summary>
        /// Delete part for configurations; only configurations among the direct targets are
        /// considered, not their descendants.
        /// </summary>
        [CommandImplementation]
        static ICommand m_DeleteConfigurationCommandImplementation =
            CommandFactory.CreateCompound(
                BaseCommands.Delete,
                new CommandPartColl<Object>
                {
                    RC.When(DeleteCommandContract.TargetsDetermined),
                    DeleteCommandContract.OperationChecked,
                    {
                        //Choose selected configuration
                        (parameter) =>
                        {
                            // A cancelled command context stops the part before any dialog is
                            // shown.
                            if (CommandContext.CurrentToken.IsCancellationRequested) return;
                            Item[] profiles =
                                (DeleteCommandContract.GetUnwrappedTargets()
                                    .OfType<Item>().WhereIsItem("configuration").ToArray());

                            if (profiles.Length == 0)
                            {
                                return;
                            }

                            // The operation is denied unless the dialog returns true. Any other
                            // result stops the delete.
                            if (MessageBox.Show(GT._(
                                        "There are Configuration profiles within selected items. Do you really want to delete them and their children ?"),
                                    GT._("Delete Configuration profiles"), MessageBoxButton.YesNo) != true)
                            {
                                DeleteCommandContract.DenyOperation();
                            }
                            else
                            {
                                // If several selected configurations report being active, the last
                                // one in target order is chosen. When none is active, nothing is
                                // invoked.
                                Item selectedProfile =
                                    profiles.Where(c => c.GetIsActiveConfiguration()).LastOrDefault();


                                if (selectedProfile != null)
                                {


                                    ((object)selectedProfile.Parent)
                                        .Invoke(SolutionItemCommands.SetActiveConfiguration, null);
                                }
                            }
                        }
                    }
                },
                _ => true
            );




        /// <summary>
        /// Delete part in the DataChecked stage that marks nested targets as eliminated. Each
        /// subtree is then handled once through its topmost item; for example, deleting folder F
        /// and codeunit C inside it eliminates C.
        /// </summary>
        [CommandImplementation]
        static ICommand m_DeleteItemCommandImplementation =
            CommandFactory.CreateCompound(BaseCommands.Delete,
                new CommandPartColl<Object>
                {
                    RC.When(DeleteCommandContract.OperationChecked),
                    DeleteCommandContract.DataChecked,
                    {
                        (parameter) =>
                        {
                            var changed = false;
                            IEnumerable<Item> eliminated = null;
                            IEnumerable<Item> processedData =
                                EliminateItemsDuplicates(
                                    DeleteCommandContract.GetUnwrappedTargets().OfType<Item>(), out eliminated,
                                    out changed);
                            if (changed)
                            {
                                DeleteCommandContract.SetEliminatedTargets(eliminated);
                            }
                        }
                    }
                },
                _ => true
            );

        #endregion

        /// <summary>
        /// Holds the GUID key of a codeunit's metadata in the workspace; Guid.Empty means no
        /// metadata was stored.
        /// </summary>
        [ItemDefinition, Definition(typeof(Item))]
        public static readonly SimplePropertyDefinition<Guid> CopyPasteMetadataTagProperty =
            new SimplePropertyDefinition<Guid>(nameof(CopyPasteMetadataTagProperty),
                flags: PropertyFlags.AffectsMetadata | PropertyFlags.AffectsDocumentSerialization |
                PropertyFlags.ComandHandlersAreTransparent);

        /// <summary>
        /// Holds the (codeunit tag, child key) tuple set on library element children at copy time.
        /// It is null when cleared.
        /// </summary>
        [ItemDefinition, Definition(typeof(LibraryElement))]
        public static readonly SimplePropertyDefinition<Tuple<Guid, Guid>> CopyPasteChildMetadataTagProperty =
            new SimplePropertyDefinition<Tuple<Guid, Guid>>(nameof(CopyPasteChildMetadataTagProperty),
                flags: PropertyFlags.AffectsMetadata | PropertyFlags.AffectsDocumentSerialization |
                PropertyFlags.ComandHandlersAreTransparent);

        //copy paste cu document support
        [ItemDefinition, Definition(typeof(Item))]
        public static readonly SimplePropertyDefinition<string> CopyPasteCodeUnitFileContentProperty =
            new SimplePropertyDefinition<string>(nameof(CopyPasteCodeUnitFileContentProperty),
                flags: PropertyFlags.AffectsMetadata | PropertyFlags.AffectsDocumentSerialization |
                PropertyFlags.ComandHandlersAreTransparent);

        /// <summary>
        /// Limited to "codeunit" items, stored under the name "temp.declareditems" with a null
        /// default. Copy sets it only for a non-empty list, and the copy finalizer resets it to
        /// null.
        /// </summary>
        [ItemDefinition, Definition("codeunit")]
        public static readonly SimplePropertyDefinition<PersistentList<LibraryElementReference>>
            CopyPasteCodeUnitDeclaredItemsProperty =
                new SimplePropertyDefinition<PersistentList<LibraryElementReference>>("temp.declareditems",
                    null,
                    flags: PropertyFlags.AffectsMetadata | PropertyFlags.AffectsDocumentSerialization |
                    PropertyFlags.ComandHandlersAreTransparent);

        /// <summary>
        /// Paste finalizer that groups pasted datapoints by their group name and collects pasted
        /// groups. For each group whose name matches, it attaches a deferred action. If the group's
        /// name differs when that action runs, every matched datapoint's group is rewritten to the
        /// new name; for example, group "G" becoming "G1" moves datapoints from "G" to "G1".
        /// </summary>
        [CommandImplementation] static ICommand m_PasteCommandFinalizer_DataPointGroupRefactor =
            CommandFactory.CreateFinalizer(BaseCommands.Paste,
            (object param) =>
            {
                //This is handled here because paste of a same named group with datapoints must tie datapoints with that group

                if (CommandContext.Current.Workspace.TryGetValue("actedItems", out object acteditemso) &&
                    acteditemso is List<Item> actedItemsList)
                {
                    Dictionary<string, List<Item>> dataPointsForPaste = new Dictionary<string, List<Item>>();
                    List<Item> groupsForPaste = new List<Item>();
                    foreach (Item item in
                             actedItemsList.SelectMany(i => i.DescendantsAndSelf()))
                    {
                        if (item.IsItem("datapoint"))
                        {
                            var groupName = DataPointProperties.GroupProperty.Get(item);
                            // Datapoints with an empty or null group name are not tracked.
                            if (!string.IsNullOrEmpty(groupName))
                            {
                                if (!dataPointsForPaste.TryGetValue(groupName, out var groupDataPoints))
                                {
                                    dataPointsForPaste[groupName] = groupDataPoints = new List<Item>();
                                }

                                groupDataPoints.Add(item);
                            }
                        }
                        else if (item.IsItem("group"))
                        {
                            groupsForPaste.Add(item);
                        }
                    }

                    foreach (Item group in groupsForPaste)
                    {
                        // The name is captured now so the deferred action can detect a later
                        // change. Two pasted groups with the same name both get actions over the
                        // same datapoint list.
                        var groupName = ItemProperties.NameProperty.Get(group);
                        if (dataPointsForPaste.TryGetValue(groupName, out var groupDataPoints))
                        {
                            // The action is attached to run later in the command context rather
                            // than right away, so it sees the group's name as it is at that point.
                            CommandContext.Current.AttachInContextPost((ctx) =>
                            {
                                var currentGroupName = ItemProperties.NameProperty.Get(group);
                                if (currentGroupName != groupName)
                                {
                                    foreach (var dataPoint in groupDataPoints)
                                    {
                                        DataPointProperties.GroupProperty.Set(dataPoint, currentGroupName);
                                    }
                                }
                            });
                        }
                    }
                }
            });
    }
}
