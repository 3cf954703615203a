/*
 * Registers the HMI editor's handlers for the shared Delete, GlobalSearch, ShowGlobalSearchResult,
 * Copy and GoTo commands, each built as a compound or routed command model. Delete works in two
 * phases around the contract's steps: the first phase records, under one shared data key, which
 * controllers, terminals, code units and other text templates still use the text templates being
 * removed, and the second phase later clears those references once the operation has been
 * performed and allowed. Global search scans the text templates in scope and adds matching gadgets
 * as results. Showing a result and GoTo both open the template editor and pass a row/column tuple
 * to the editor's ChangeSelectedVariableFromResults command. Copy drops entries whose ancestors
 * are being copied as well.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.HmiEditor.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Infrastructure.HelperStructures;
using ICommandable = RALROVO.ApplicationModel.ICommandable;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor {
    /// <summary>En statisk klasse med gemensamma metoder för kommando-implementationer inom HmiEditorn.</summary>
    public static class BaseCommandsImplHmiEditor {

        #region Statiska Konstanter

        /// <summary>
        /// These translated words are used in two ways: as the suffix of a per-category detail key,
        /// and as values in the summary list stored under the base key. The perform phase compares
        /// the summary list against CodeUnitKey, so each word must be the same string in both
        /// phases.
        /// </summary>
        public static readonly string ControllersKey = GT._("On controllers");

        public static readonly string TerminalsKey = GT._("On terminals");

        public static readonly string TemplatesKey = GT._("In templates");

        public static readonly string CodeUnitKey = GT._("On CodeUnits");

        #endregion Statiska Konstanter

        #region Gemensamma Kommandon

        /// <summary>
        /// The delete parts run in contract order: the first lambda follows TargetsDetermined and
        /// only records usage data, and the second follows OperationPerformed and changes solution
        /// items.
        /// </summary>
        [CommandImplementation]
        private static ICommand m_DeleteCommandImplementation =
            CommandFactory.CreateCompound<IDeletable>(
                "ISelectable",
                BaseCommands.Delete,
                new ContractCommandPartColl<IDeletable, object> {
                    DeleteCommandContract.TargetsDetermined,
                    (x, parameter) => {
                        // Items that are deleted in the same operation are excluded below, so
                        // devices and code units that disappear anyway are neither reported nor
                        // cleaned up.
                        var removedItems = BaseCommandsImplHmiBase.GetRemovedItems().ToHashSet();
                        // Keyed by item id so that device and code unit links, which store
                        // template ids, can be matched. ToDictionary requires each id to be
                        // unique.
                        var templatesForDeletion = removedItems.WhereIsItem("hmi_text_template").ToDictionary(item => item.GetId(), item => item);
                        // When no text template is among the removed items, nothing is recorded,
                        // and the perform phase also finds no summary data and does nothing.
                        if (templatesForDeletion.Count == 0) {
                            return;
                        }
                        // Only controllers and terminals that stay in the solution are checked.
                        var devices = GlobalContext.LookupManager.GlobalLookup["solution_items"].WhereIsAnyItemOf("controller", "terminal").OfType<Item>().Where(dev => !removedItems.Contains(dev));
                        var hasControllers = false;
                        var hasTerminals = false;
                        var hasCodeUnits = false;
                        foreach (var dev in devices) {
                            // A device can hold one DeviceTemplate value per configuration, so
                            // each aggregated value is checked separately.
                            foreach (var templProp in BaseCommandsImplHmiBase.GetAggregablePropertyValues(TextMenuProperties.DeviceTemplate, dev)) {
                                if (templProp.Value is HmiTemplateExportInfo hmiTempl) {
                                    // A value without a target link falls back to Guid.Empty,
                                    // which matches only a template whose id is Guid.Empty.
                                    var tId = hmiTempl.TargetTemplateLink?.TemplateId ?? Guid.Empty;
                                    if (templatesForDeletion.ContainsKey(tId)) {
                                        if (dev.IsItem("controller")) {
                                            hasControllers = true;
                                            // The detail key is the base key plus "." plus the
                                            // category word, and the value is the device name. A
                                            // device is recorded once for each of its values that
                                            // links to a deleted template.
                                            DeleteCommandContract.SetDeleteData($"{"RALROVO.SharkPLC.IDE.Definitions.HmiEditor.HmiUsed.HmiTemplate"}.{ControllersKey}", dev.GetName());
                                        } else if (dev.IsItem("terminal")) {
                                            hasTerminals = true;
                                            DeleteCommandContract.SetDeleteData($"{"RALROVO.SharkPLC.IDE.Definitions.HmiEditor.HmiUsed.HmiTemplate"}.{TerminalsKey}", dev.GetName());
                                        }
                                    }
                                }
                            }
                        }
                        // Remaining code units are grouped by their default template id, and only
                        // groups keyed by a deleted template are kept. For example, three code
                        // units that point to template T, which is being deleted, form one group
                        // and are recorded in a single call with three names.
                        var codeUnitReferences = GlobalContext.LookupManager.GlobalLookup["solution_items"].WhereIsItem("codeunit").OfType<Item>()
                                                              .Where(codeUnit => !removedItems.Contains(codeUnit))
                                                              .GroupBy(codeUnit => HmiTextTemporaryProperties.DefaultHmiTextTemplate.Get(codeUnit)?.TemplateId ?? Guid.Empty)
                                                              .Where(grp => templatesForDeletion.ContainsKey(grp.Key)).ToList();
                        foreach (var grp in codeUnitReferences) {
                            hasCodeUnits = true;
                            DeleteCommandContract.SetDeleteData($"{"RALROVO.SharkPLC.IDE.Definitions.HmiEditor.HmiUsed.HmiTemplate"}.{CodeUnitKey}", grp.Select(codeUnit => codeUnit.GetName()).ToArray());
                        }
                        // Collects other templates that embed gadgets of a deleted template. A set
                        // is used so that a template reached from several deleted templates is
                        // listed once.
                        var subscribers = new HashSet<HmiTextTemplate>();
                        foreach (var hmiTextTemplateItem in templatesForDeletion.Values) {
                            if (hmiTextTemplateItem.GetDocument() is not HmiTextTemplate hmiTextTemplate) {
                                continue;
                            }
                            // Gadgets whose parent row is already deleted no longer count as uses.
                            var templateGadgets = HmiTextTemplateManager.Current.GetHmiTemplateGadgetsFromTemplate(hmiTextTemplate).Where(gadget => !gadget.GetIsParentRowDeleted()).ToList();
                            if (templateGadgets.Count <= 0) {
                                continue;
                            }
                            // Grouping by the containing template gives one entry per subscriber.
                            // Templates that are already deleted, or whose ParentGuid is itself
                            // being deleted, are dropped.
                            var hmiTextTemplates = templateGadgets.GroupBy(gadget => gadget.GetParentTemplate()).Where(pair => pair.Key is { IsDeleted: false } && !templatesForDeletion.ContainsKey(pair.Key.ParentGuid));
                            if (hmiTextTemplates.Any()) {
                                subscribers.AddRange(hmiTextTemplates.Select(grouping => grouping.Key));
                            }
                        }
                        // The summary entries under the plain base key are written after the
                        // details. They list the categories that have uses, and the perform phase
                        // reads exactly this list.
                        if (hasControllers) {
                            DeleteCommandContract.SetDeleteData("RALROVO.SharkPLC.IDE.Definitions.HmiEditor.HmiUsed.HmiTemplate", ControllersKey);
                        }
                        if (hasTerminals) {
                            DeleteCommandContract.SetDeleteData("RALROVO.SharkPLC.IDE.Definitions.HmiEditor.HmiUsed.HmiTemplate", TerminalsKey);
                        }
                        if (hasCodeUnits) {
                            DeleteCommandContract.SetDeleteData("RALROVO.SharkPLC.IDE.Definitions.HmiEditor.HmiUsed.HmiTemplate", CodeUnitKey);
                        }
                        if (subscribers.Count > 0) {
                            // Subscribers are reported by template name, followed by their summary
                            // word.
                            DeleteCommandContract.SetDeleteData($"{"RALROVO.SharkPLC.IDE.Definitions.HmiEditor.HmiUsed.HmiTemplate"}.{TemplatesKey}", subscribers.Select(template => template.TemplateName).ToArray());
                            DeleteCommandContract.SetDeleteData("RALROVO.SharkPLC.IDE.Definitions.HmiEditor.HmiUsed.HmiTemplate", TemplatesKey);
                        }
                    },
                    RC.When(DeleteCommandContract.DataChecked),
                    DeleteCommandContract.OperationPerformed,
                    (x, parameter) => {
                        // The cleanup is skipped when the command was cancelled or the contract
                        // did not allow the delete.
                        if (CommandContext.CurrentToken.IsCancellationRequested || !DeleteCommandContract.IsOperationAllowed()) {
                            return;
                        }
                        // Reads the category words stored by the first phase, or the data left
                        // under that key at this point, with duplicates removed. An empty list
                        // means no reported use, so no reference is touched.
                        var userChoiceWords = DeleteCommandContract.GetDeleteData<object>("RALROVO.SharkPLC.IDE.Definitions.HmiEditor.HmiUsed.HmiTemplate").OfType<string>().Distinct().ToList();
                        if (userChoiceWords.Count == 0) {
                            return;
                        }
                        var removedItems = BaseCommandsImplHmiBase.GetRemovedItems().ToHashSet();
                        // Recomputed from the removed items, this time as a set of ids only,
                        // because this phase needs only membership tests.
                        var templatesForDeletion = removedItems.WhereIsItem("hmi_text_template").Select(item => item.GetId()).ToHashSet();
                        if (templatesForDeletion.Count == 0) {
                            return;
                        }
                        var devices = GlobalContext.LookupManager.GlobalLookup["solution_items"].WhereIsAnyItemOf("controller", "terminal").OfType<Item>().Where(dev => !removedItems.Contains(dev));
                        if (templatesForDeletion.Count == 0) {
                            return;
                        }
                        // Device references are cleared whenever the summary list is non-empty,
                        // whichever category words it contains.
                        foreach (var dev in devices) {
                            var shouldBeCleared = false;
                            foreach (var templProp in BaseCommandsImplHmiBase.GetAggregablePropertyValues(TextMenuProperties.DeviceTemplate, dev)) {
                                if (templProp.Value is HmiTemplateExportInfo hmiTempl) {
                                    var tId = hmiTempl.TargetTemplateLink?.TemplateId ?? Guid.Empty;
                                    if (templatesForDeletion.Contains(tId)) {
                                        // Only the configuration whose value points to a deleted
                                        // template is cleared. Other configurations of the same
                                        // device keep their values.
                                        BaseCommandsImplHmiBase.ClearAggregablePropertyValue(TextMenuProperties.DeviceTemplate, dev, templProp.Configuration);
                                        shouldBeCleared = true;
                                    }
                                }
                            }
                            // DefinitionPath is reset once per device, and only if at least one of
                            // its template values was cleared.
                            if (shouldBeCleared) {
                                TextMenuProperties.DefinitionPath.Set(dev, PropertyDefinitionBase.UnsetValue);
                            }
                        }

                        // Code unit links are cleared only when the code unit category is in the
                        // list. This loop walks all code units in the solution, not only the ones
                        // that remain, and takes a ToList snapshot before any value is set.
                        if (userChoiceWords.Contains(CodeUnitKey)) {
                            foreach (var codeUnit in GlobalContext.LookupManager.GlobalLookup["solution_items"].WhereIsItem("codeunit").OfType<Item>().ToList()) {
                                var link = HmiTextTemporaryProperties.DefaultHmiTextTemplate.Get(codeUnit);
                                if (link != null && templatesForDeletion.Contains(link.TemplateId)) {
                                    HmiTextTemporaryProperties.DefaultHmiTextTemplate.Set(codeUnit, null);
                                }
                            }
                        }
                    },
                },
                (x, parameter) => true);

        /// <summary>
        /// Adds HMI text template gadgets to a global search; it runs after the ScopeCheck_2 and
        /// Search_3 steps of the contract.
        /// </summary>
        [CommandImplementation]
        private static ICommand m_GlobalSearchCommandImplementation =
            CommandFactory.CreateCompound<object>(
                BaseCommands.GlobalSearch,
                new CommandPartColl<object> {
                    RC.When(GlobalSearchCommandContract.ScopeCheck_2),
                    GlobalSearchCommandContract.Search_3,
                    param => {
                        if (CommandContext.Current.IsCanceled()) {
                            return;
                        }
                        // Without search info there is no pattern, so no results are added.
                        var searchInfo = GlobalSearchCommandContract.SearchInfo;
                        if (searchInfo == null) {
                            return;
                        }
                        // The regex comes from the shared global search helper, so matching
                        // follows the same options as other editors.
                        var regex = BaseCommandsImplGlobalSearch.CreateSearchRegex(searchInfo);
                        // Templates are found anywhere under the scope items. Distinct removes
                        // items reached through several scope entries before their documents are
                        // loaded.
                        var templates = GlobalSearchCommandContract.SearchScope.SelectMany(item => item.DescendantsAndSelf().OfType<Item>()).Where(item => item.TypeId == "hmi_text_template")
                                                                   .Distinct().Select(item => item.GetDocument()).OfType<HmiTextTemplate>().ToList();
                        if (templates.Count == 0) {
                            return;
                        }
                        foreach (var template in templates) {
                            var path = BaseCommandsImplGlobalSearch.GetItemPath(template.ParentItem);
                            var templateName = template.TemplateName;
                            // For each gadget the LCD format is tested first; only if it does not
                            // match are the path previews of its link properties tested.
                            foreach (var child in template.FlatChildren) {
                                if (child.Gadget is not { } gadget) {
                                    continue;
                                }
                                // Cancellation is checked for each gadget and again for each link,
                                // so a long search stops quickly.
                                if (CommandContext.Current.IsCanceled()) {
                                    return;
                                }
                                if (!string.IsNullOrEmpty(gadget.FormatForLcd) && regex.IsMatch(gadget.FormatForLcd)) {
                                    AddGadgetToSearchResult(gadget, template.ParentItem, path, templateName);
                                    continue;
                                }
                                foreach (var prop in HmiGadgetManager.Current.HmiLinkProperties.Where(prop => prop.IsDefinedFor(gadget))) {
                                    if (prop.Get(gadget) is not { } link) {
                                        continue;
                                    }
                                    if (CommandContext.Current.IsCanceled()) {
                                        return;
                                    }
                                    var pathPreview = link.PathPreview;
                                    if (!string.IsNullOrEmpty(pathPreview) && regex.IsMatch(pathPreview)) {
                                        AddGadgetToSearchResult(gadget, template.ParentItem, path, templateName);
                                        // The break ends the link loop after the first match, so
                                        // each gadget is added at most once.
                                        break;
                                    }
                                }
                            }
                        }
                    },
                },
                param => true);

        /// <summary>
        /// Builds one result from a gadget. The stored source object is the gadget's menu entry,
        /// which ShowGlobalSearchResult needs to compute the row to select.
        /// </summary>
        private static void AddGadgetToSearchResult(IHmiTextGadget gadget, Item templateItem, string path, string templateName) {
            GlobalSearchCommandContract.Results.Add(new GlobalSearchResult {
                ScopeTypeText = GT._("HMI Editor"),
                SourceObjectName = gadget.FormatForLcd,
                SourceObject = HmiTextTemplateManager.Current.GetEntryFromGadget(gadget),
                SourceItem = templateItem,
                SourceObjectType = GT._("HMI Text Gadget"),
                Path = path,
            });
        }

        /// <summary>
        /// Implementation av kommandot som visar en sökträff. Öppnar textmallens editor och markerar den hittade posten.
        /// </summary>
        [CommandImplementation]
        private static ICommand m_ShowGlobalSearchResultCommandImplementation = new RoutedCommandModel<GlobalSearchResult>(
            BaseCommands.ShowGlobalSearchResult, async result => {
                // Only results whose item holds a text template are handled. The editor is opened
                // and awaited before the editor instance is looked up.
                if (result.SourceItem.GetDocument() is HmiTextTemplate) {
                    await result.SourceItem.Invoke(SolutionItemCommands.OpenEditor, null);

                    if (result.SourceObject is HmiTextMenuEntry hmiTextGadgetEntry) {
                        if (OpenEditorCommandContract.TryGetEditor(result.SourceItem) is ICommandable commandable) {
                            // The row is the entry's index in the template minus one, and the
                            // column is always 0. For example, an index of 3 gives the tuple (2,
                            // 0).
                            var indexPosition = new Tuple<int, int>(hmiTextGadgetEntry.GetIndexInTemplate() - 1, 0);
                            try {
                                _ = GlobalContext.LookupManager.GetLookup(commandable, true)[nameof(ICommandable)];
                                // Finds the routed command attached to the editor for
                                // ChangeSelectedVariableFromResults and runs it only if CanExecute
                                // accepts the position. An ArgumentOutOfRangeException is
                                // swallowed, which leaves the editor open with no selection
                                // change.
                                var command = (ICommand)GlobalContext.LookupManager.GetLookup(commandable, true)[nameof(ICommandable)]
                                                           .OfType<IRoutedCommandAttacheable>()
                                                           .FirstOrDefault(r => r.Command == HmiEditorCommands.ChangeSelectedVariableFromResults);
                                if (command != null && command.CanExecute(indexPosition)) {
                                    command.Execute(indexPosition);
                                }
                            } catch (ArgumentOutOfRangeException) { }
                        }
                    }
                }
            }, SolutionRules.GlobalSolutionCommandCanExecuteAnyModePredicate);

        /// <summary>Hanterar kommandot "Copy" och tar bort poster ur kopieringen vars överordnade poster redan kopieras.</summary>
        [CommandImplementation]
        private static ICommand m_CopyCommandImplementation =
            CommandFactory.CreateCompound<ICopyPaste, Tuple<IEnumerable<ICopyPaste>, IDataObject>>(
                "ISelectable",
                BaseCommands.Copy,
                new ContractCommandPartColl<ICopyPaste, Tuple<IEnumerable<ICopyPaste>, IDataObject>> {
                    RC.When(CopyPasteCommandContract.TargetsDetermined),
                    CopyPasteCommandContract.OperationChecked,
                    (coll, parameter) => {
                        // Unwrapped targets are the selected objects themselves, so menu entries
                        // can be found by type.
                        var targets = CopyPasteCommandContract.GetUnwrappedTargets();
                        var hmiEntries = targets.OfType<HmiTextMenuEntry>().ToList();
                        if (hmiEntries.Count > 0) {
                            // Entries are grouped by their direct parent. A group whose parent is
                            // the root entry is always kept. Any other group is removed from the
                            // copy as a whole when its parent, or any ancestor of the parent, is
                            // also being copied, because copying the ancestor already includes it.
                            // For example, if A and its child B are both copied, the group under
                            // A, which contains B, is eliminated; A's group is under the root and
                            // stays.
                            var entryCollGroups = hmiEntries.GroupBy(entry => entry.ParentEntry).ToList();
                            foreach (var entryCollGroup in entryCollGroups) {
                                switch (entryCollGroup.Key) {
                                    case HmiTextRootMenuEntry:
                                        continue;
                                    default:
                                        // ParentsAndSelf includes the group key itself, so a
                                        // directly selected parent is enough to eliminate the
                                        // group.
                                        if (entryCollGroup.Key is HmiTextMenuEntry && entryCollGroup.Key.ParentsAndSelf().Any(parent => hmiEntries.Contains(parent))) {
                                            CopyPasteCommandContract.SetEliminatedTargets(entryCollGroup);
                                        }
                                        continue;
                                }
                            }
                        }
                    },
                },
                (_targets, _parameter) => true);

        #endregion Gemensamma Kommandon

        /// <summary>
        /// Ignorera att textmall ska öppnas vid navigering.
        /// </summary>
        [ItemDefinition, Definition(typeof(CommonTraceEntryContent))] public static readonly PropertyDefinitionBase<bool> IgnoreTextTemplate =
            PropertyDefinitions.DefineSimple<bool>("HmiBase.BaseCommands.GoTo.IgnoreTextTemplate", false, null, PropertyFlags.TemporaryObject);

        /// <summary>Kommandoimplementation som hanterar kommando "GoTo" som sätter fokus i editorn till textmall och dess variabel.</summary>
        [CommandImplementation]
        private static ICommand m_BaseGoToCommandImplementation = new RoutedCommandModel<CommonTraceEntryContent>(
            BaseCommands.GoTo, async trace => {
                // The sub-items are walked in order, and a text template seen later replaces an
                // earlier one. An item whose document is an IHmiTemplate replaces it only if a
                // template or such an item came first, and in that case it clears item. For
                // example, [template A, X] with an IHmiTemplate document in X leaves no template
                // to open, while [X, template A] opens A.
                Item item = null;
                Item linkedCodeUnit = null;
                foreach (var subItem in trace.SubItems.OfType<Item>()) {
                    if (subItem.IsItem("hmi_text_template")) {
                        linkedCodeUnit = null;
                        item = subItem;
                    } else {
                        if (item != null || linkedCodeUnit != null) {
                            if (subItem.GetDocument() is IHmiTemplate) {
                                item = null;
                                linkedCodeUnit = subItem;
                            }
                        }
                    }
                }
                if (item != null) {
                    // The IgnoreTextTemplate flag on the trace suppresses opening the editor
                    // entirely.
                    if (!IgnoreTextTemplate.Get(trace)) {
                        await item.Invoke(SolutionItemCommands.OpenEditor, null);
                        if (OpenEditorCommandContract.TryGetEditor(item) is ICommandable commandable) {
                            // A negative line means the trace has no position. Otherwise line and
                            // column are passed as they are, with no minus-one shift as in the
                            // search result handler.
                            if (trace.Line >= 0) {
                                var indexPosition = new Tuple<int, int>(trace.Line, trace.Column);
                                try {
                                    _ = GlobalContext.LookupManager.GetLookup(commandable, true)[nameof(ICommandable)];
                                    var command = (ICommand)GlobalContext.LookupManager.GetLookup(commandable, true)[nameof(ICommandable)]
                                                               .OfType<IRoutedCommandAttacheable>()
                                                               .FirstOrDefault(r => r.Command == HmiEditorCommands.ChangeSelectedVariableFromResults);
                                    // The same editor command lookup is used as for search
                                    // results, and out-of-range positions are swallowed the same
                                    // way.
                                    if (command != null && command.CanExecute(indexPosition)) {
                                        command.Execute(indexPosition);
                                    }
                                } catch (ArgumentOutOfRangeException) { }
                            }
                        }
                    }
                }
            },
            trace => SolutionRules.GlobalSolutionCommandCanExecuteAnyModePredicate(trace));
    }
}
