/*
 * Registers the HMI graphic editor's command implementations. Four Delete compounds each hook a
 * different stage of the shared delete contract. One clears device template settings that point to
 * deleted templates, one passes work to HandleDeletedUserGroups, and two show confirmation dialogs
 * for gadget styles and images that are still in use. Other commands keep template pages in step
 * with renamed or deleted user groups, search gadget link paths and select the matched gadget, and
 * open a template for a trace entry. For image resources, Copy stores a compressed snapshot in the
 * command workspace under a new Guid set on the item, Paste writes that snapshot back to a file,
 * and the Copy finalizer clears the Guid on the copied items.
 */
using MessageBox = RALROVO.SharkPLC.IDE.Controls.MessageBox;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Nt.Base64;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Infrastructure.HelperStructures;
using RALROVO.SharkPLC.IDE.Controls;
using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    public static partial class BaseCommandsImplHmiGraphicEditor
    {
        /// <summary>
        /// Translated labels, evaluated once when the static class is initialised, so they use the
        /// language active at that moment.
        /// </summary>
        public static readonly string ControllersKey = GT._("On controllers");
        public static readonly string TerminalsKey = GT._("On terminals");
        public static readonly string GraphicalTemplatesKey = GT._("In Graphical templates");
        public static readonly string CodeUnitKey = GT._("On CodeUnits");
        public static readonly string GadgetStylesKey = GT._("In Gadget Styles");
        private const string DeletedUserGroupKey = "RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.DeletedUserGroup";
        /// <summary>
        /// Delete-data key listing the names of used gadget styles; the template names for one
        /// style are read under this key plus "." plus the style name.
        /// </summary>
        private const string DeleteContractGadgetStylesIsHmiUsed = "RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.HmiUsed.GadgetStyles";
        /// <summary>
        /// Same scheme as the gadget-style key, for image resources: the key lists image names, and
        /// the key plus "." plus an image name lists the templates using that image.
        /// </summary>
        private const string DeleteContractImageResourcesIsHmiUsed = "RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.HmiUsed.ImageResource";

        /// <summary>
        /// Runs CollectHmiTemplatesUsage after targets are determined, then waits for the
        /// data-checked and operation-performed stages before cleaning up devices that keep
        /// configurations of deleted templates.
        /// </summary>
        [CommandImplementation]
        private static ICommand m_DeleteCommandImplementation = CommandFactory.CreateCompound<IDeletable>("ISelectable", BaseCommands.Delete,
            new ContractCommandPartColl<IDeletable, object>()
            {
                DeleteCommandContract.TargetsDetermined,
                CollectHmiTemplatesUsage,
                RC.When(DeleteCommandContract.DataChecked),
                DeleteCommandContract.OperationPerformed,

                delegate(IEnumerable<IDeletable> x, object parameter)
                {
                    // The cleanup must only run for a delete that really goes ahead; on
                    // cancellation or denial, devices keep their template configuration.
                    if (CommandContext.CurrentToken.IsCancellationRequested || !DeleteCommandContract.IsOperationAllowed())
                        return;

                    // First, get the list of templates that have any HMI dependencies
                    var hmiTemplates = DeleteCommandContract
                        .GetDeleteData<object>("RALROVO.SharkPLC.IDE.Definitions.HmiEditor.HmiUsed.HmiTemplate")
                        .OfType<string>()
                        .Distinct()
                        .ToList();

                    // No need to continue if there aren't any.
                    if (hmiTemplates.Count == 0)
                        return;

                    // Collect the deleted items.
                    var removedItems = BaseCommandsImplHmiBase.GetRemovedItems()
                        .ToHashSet();

                    // Collect the IDs of any HMI templates that were deleted
                    var templatesForDeletion = removedItems
                        .WhereIsItem("hmi_graphic_template")
                        .Select(item => item.GetId())
                        .ToHashSet();

                    // No need to continue if there are no HMI templates deleted
                    if (templatesForDeletion.Count == 0)
                        return;

                    // Collect the controllers and terminals that are not being deleted
                    var deviceItems = GlobalContext.LookupManager.GlobalLookup["solution_items"]
                        .WhereIsAnyItemOf("controller", "terminal")
                        .OfType<Item>()
                        .Where(dev => !removedItems.Contains(dev));

                    // For each device, scan the configured display templates.
                    foreach (Item item in deviceItems)
                    {
                        // Tracks whether any configuration of this device referenced a deleted
                        // template, so DefinitionPath is unset once after the loop and only for
                        // affected devices.
                        var hasEntryToRemove = false;

                        // Each aggregable value carries its Configuration, which is handed back to
                        // ClearAggregablePropertyValue so that only the entry for that
                        // configuration is cleared.
                        foreach (var graphicTemplateProp in BaseCommandsImplHmiBase.GetAggregablePropertyValues(GraphicProperties.DeviceTemplate, item))
                        {
                            //make sure that HmiGraphicTemplateExportInfo object we get is what we need
                            if (!(graphicTemplateProp.Value is HmiGraphicTemplateExportInfo templateInfo))
                                continue;

                            var templateId = templateInfo.TemplateId;
                            // Example: a device with configurations using templates A and B, where
                            // only A is being deleted, gets A's entry cleared and B's kept, yet
                            // hasEntryToRemove becomes true, so DefinitionPath is also unset.
                            if (templatesForDeletion.Contains(templateId))
                            {
                                hasEntryToRemove = true;
                                //if this template was deleted, clear the configured values
                                BaseCommandsImplHmiBase.ClearAggregablePropertyValue(GraphicProperties.DeviceTemplate, item, graphicTemplateProp.Configuration);
                            }
                        }

                        //now when we are sure it has to be deleted, clear the definition path assigned
                        if (hasEntryToRemove)
                        {
                            // Writing UnsetValue resets the property instead of storing an empty
                            // path.
                            GraphicProperties.DefinitionPath.Set(item, PropertyDefinitionBase.UnsetValue);
                        }
                    }
                },
            },
            delegate(IEnumerable<IDeletable> x, object parameter)
            {
                // The enabling predicate accepts any targets, so this part joins every Delete of
                // selectable items and decides inside its stages whether to act.
                return true;
            });

        /// <summary>
        /// Second Delete part: after targets are determined it only calls HandleDeletedUserGroups,
        /// with no confirmation stage.
        /// </summary>
        [CommandImplementation]
        private static ICommand m_DeleteCommandImplementation2 = CommandFactory.CreateCompound<IDeletable>("ISelectable", BaseCommands.Delete,
            new ContractCommandPartColl<IDeletable, object>()
            {
                DeleteCommandContract.TargetsDetermined,
                HandleDeletedUserGroups,
            },
            delegate(IEnumerable<IDeletable> x, object parameter)
            {
                return true;
            });

        /// <summary>
        /// Runs CollectGadgetStylesUsage, then at the operation-checked stage asks the user to
        /// confirm deleting styles that templates still use; denial stops the whole delete.
        /// </summary>
        [CommandImplementation]
        private static ICommand m_DeleteCommandImplementation3 = CommandFactory.CreateCompound<IDeletable>("ISelectable", BaseCommands.Delete,
            new ContractCommandPartColl<IDeletable, object>()
            {
                DeleteCommandContract.TargetsDetermined,
                CollectGadgetStylesUsage,
                RC.When(DeleteCommandContract.TargetsDetermined),
                DeleteCommandContract.OperationChecked,

                delegate(IEnumerable<IDeletable> x, object parameter)
                {
                    // Distinct keeps a style name that was recorded more than once from appearing
                    // twice in the dialog.
                    var gadgetStyles = DeleteCommandContract
                        .GetDeleteData<object>(DeleteContractGadgetStylesIsHmiUsed)
                        .OfType<string>()
                        .Distinct()
                        .ToList();

                    // None of the deleted gadget styles are used.
                    if (!gadgetStyles.Any())
                        return;

                    // Create the dialog text.
                    var uiText = string.Empty;
                    // Builds one line per style. Example: Red used by T1 and T2, and Blue used by
                    // T3, gives "Red: T1, T2", a newline, then "Blue: T3".
                    foreach (string stylesName in gadgetStyles)
                    {
                        // A newline goes only before the second and later lines, so the list has
                        // no leading blank line.
                        if (!string.IsNullOrEmpty(uiText))
                            uiText += Environment.NewLine;

                        // The per-style key is the base key plus "." plus the style name, for
                        // example the base key followed by ".Red".
                        var templatesNames = DeleteCommandContract
                            .GetDeleteData<object>(DeleteContractGadgetStylesIsHmiUsed + "." + stylesName)
                            .OfType<string>().Distinct().ToList();

                        uiText += $"{stylesName}: {string.Join(", ", templatesNames)}";
                    }

                    // In the format string {0} is the built list and {1} a newline, so the list
                    // sits on its own lines between the question sentences.
                    var result = MessageBox.Show(
                        SH.Format(GT._("Gadget Styles that you are trying to delete are being used.{1}{0}{1}Are you sure that you want to delete those gadget styles?"), uiText, Environment.NewLine),
                        GT._("Delete Gadget Styles"),
                        MessageBoxButton.OKCancel);

                    // Operation is cancelled or no was selected
                    if (result == null || result == false)
                        DeleteCommandContract.DenyOperation();
                },

                RC.When(DeleteCommandContract.DataChecked),
                DeleteCommandContract.OperationPerformed,

                delegate(IEnumerable<IDeletable> x, object parameter)
                {
                    // Operation has been started & not yet denied
                    if (!CommandContext.CurrentToken.IsCancellationRequested)
                        DeleteCommandContract.IsOperationAllowed();
                },
            },
            delegate(IEnumerable<IDeletable> x, object parameter)
            {
                // Accepts any targets; whether the dialog appears depends only on the delete data
                // found.
                return true;
            });

        /// <summary>
        /// Same confirmation flow as the gadget-style part, applied to image resources after
        /// CollectImageResourcesUsage has run.
        /// </summary>
        [CommandImplementation]
        private static ICommand m_DeleteCommandImplementation4 = CommandFactory.CreateCompound<IDeletable>("ISelectable", BaseCommands.Delete,
            new ContractCommandPartColl<IDeletable, object>()
            {
                DeleteCommandContract.TargetsDetermined,
                CollectImageResourcesUsage,
                RC.When(DeleteCommandContract.TargetsDetermined),
                DeleteCommandContract.OperationChecked,

                delegate(IEnumerable<IDeletable> x, object parameter)
                {
                    // Distinct image names from the delete data; an empty list means no image in
                    // use is being deleted and no dialog is shown.
                    var imagesForDeletion = DeleteCommandContract
                        .GetDeleteData<object>(DeleteContractImageResourcesIsHmiUsed)
                        .OfType<string>()
                        .Distinct()
                        .ToList();

                    if (imagesForDeletion.Count == 0)
                        return;

                    var uiText = string.Empty;
                    // One line per image, for example "logo: Main, Alarms", separated by newlines.
                    foreach (var imageName in imagesForDeletion)
                    {
                        if (!string.IsNullOrEmpty(uiText))
                            uiText += Environment.NewLine;

                        // Template names are read under the base key plus "." plus the image name.
                        var templatesNames = DeleteCommandContract
                            .GetDeleteData<object>(DeleteContractImageResourcesIsHmiUsed + "." + imageName)
                            .OfType<string>().Distinct().ToList();

                        uiText += $"{imageName}: {string.Join(", ", templatesNames)}";
                    }

                    // Cancel or closing the box gives false or null, and both deny the operation.
                    var result = MessageBox.Show(
                        SH.Format(GT._("Images that you are trying to delete are being used.{1}{0}{1}Are you sure that you want to delete those images?"), uiText, Environment.NewLine),
                        GT._("Delete Images"),
                        MessageBoxButton.OKCancel);

                    // Operation is cancelled or no was selected
                    if (result == null || result == false)
                        DeleteCommandContract.DenyOperation();
                },

                RC.When(DeleteCommandContract.DataChecked),
                DeleteCommandContract.OperationPerformed,

                delegate(IEnumerable<IDeletable> x, object parameter)
                {
                    // Operation has been started & not yet denied
                    if (!CommandContext.CurrentToken.IsCancellationRequested)
                        DeleteCommandContract.IsOperationAllowed();
                },
            },
            delegate(IEnumerable<IDeletable> x, object parameter)
            {
                // Accepts any targets; the dialog itself decides whether the delete continues.
                return true;
            });

        #region Group Commands

        /// <summary>
        /// Runs only when the parameter is a GroupsEditorChangeLog, so the "as" cast inside always
        /// yields the change log.
        /// </summary>
        [CommandImplementation]
        private static ICommand m_GroupEditorCommitChanges = new RoutedCommandModel<object>(
            UserRightsEditorCommands.GroupEditorCommitChanges_UpdateGroupReferences,
            obj => UpdateGroups(obj as GroupsEditorChangeLog),
            obj => obj is GroupsEditorChangeLog);

        /// <summary>
        /// Gathers every page of every graphic template, grouped by its current user group id.
        /// Renamed ids get their new value, deleted groups get -1, and all other pages are
        /// refreshed. A handled grouping is removed from the list so it is changed only once and
        /// skipped by the final refresh.
        /// </summary>
        static void UpdateGroups(GroupsEditorChangeLog changelog)
        {
            // at first try to find all the items that are using the removed groups and select default
            // Get the list of templates
            List<Item> templates = new List<Item>(HmiGraphicTemplateManager.Current.GetTemplates());
            // No templates means no pages, so both the updates and the refresh are skipped.
            if (!templates.Any())
                return;

            // GetDocument may return null or another document type, and OfType drops those. The
            // groups are keyed by the ids read before any change. Example: changes 1→2 and 2→3
            // move pages that had 1 to 2, and pages that had 2 to 3, without pages cascading from
            // 1 to 3.
            List<IGrouping<int, GraphicEditorPageBase>> graphicPagesToProcess = templates
                .Select(templateItem => templateItem.GetDocument() as HmiGraphicTemplate)
                .OfType<HmiGraphicTemplate>()
                .SelectMany(template => template.EditorPages)
                .GroupBy(page => GraphicEditorPageBaseProperties.UserGroupProperty.Get(page))
                .ToList();

            // Update the group Ids
            foreach (var group in changelog.GroupIdChanges)
            {
                // The old id (group.Key.ID) selects the grouping, and group.Value is the new id
                // written to each page.
                IGrouping<int, GraphicEditorPageBase> grouping = graphicPagesToProcess
                    .FirstOrDefault(_grouping => _grouping.Key == group.Key.ID);
                if (grouping != null)
                {
                    foreach (var page in grouping)
                        GraphicEditorPageBaseProperties.UserGroupProperty.Set(page, group.Value);

                    // Removing the grouping keeps a later deleted-group entry with the same old id
                    // from resetting these pages, and keeps them out of the refresh.
                    graphicPagesToProcess.Remove(grouping);
                }
            }

            // Now deal with the removed groups
            foreach (var group in changelog.DeletedGroups)
            {
                // Deleted groups are matched by their id against the grouping keys that remain
                // after renames.
                IGrouping<int, GraphicEditorPageBase> grouping = graphicPagesToProcess
                    .FirstOrDefault(_grouping => _grouping.Key == group.ID);
                if (grouping != null)
                {
                    // -1 is the value pages get when their group no longer exists.
                    foreach (var page in grouping)
                        GraphicEditorPageBaseProperties.UserGroupProperty.Set(page, -1);

                    // Handled pages are excluded from the final refresh pass.
                    graphicPagesToProcess.Remove(grouping);
                }
            }

            // refresh the pages' states
            foreach (var page in graphicPagesToProcess.SelectMany(_grouping => _grouping))
                GraphicEditorPageBaseProperties.UserGroupProperty.Refresh(page);
        }
        #endregion Group Commands

        #region Global Search Commands

        /// <summary>
        /// After the contract's scope check and search stage, checks every gadget link on every
        /// page of the graphic templates in scope against the search regex, adding each matching
        /// gadget at most once.
        /// </summary>
        [CommandImplementation]
        private static ICommand m_GlobalSearchCommandImplementation = CommandFactory.CreateCompound<object>(BaseCommands.GlobalSearch,
            new CommandPartColl<object>()
            {
                RC.When(GlobalSearchCommandContract.ScopeCheck_2),
                GlobalSearchCommandContract.Search_3,
                param =>
                {
                    // If the operation was canceled, we are about to leave the command.
                    if (CommandContext.Current.IsCanceled())
                        return;

                    // An unexpected error yielded no search information.
                    GlobalSearchInfo searchInfo = GlobalSearchCommandContract.SearchInfo;
                    // A null SearchInfo means the search stage produced nothing to match against.
                    if (searchInfo == null)
                        return;

                    // Create a regular expression used to match any results.
                    Regex searchRegex = BaseCommandsImplGlobalSearch.CreateSearchRegex(searchInfo);

                    // Get a list of templates within the search scope.
                    List<HmiGraphicTemplate> templates = GlobalSearchCommandContract.SearchScope
                        .SelectMany(item => item.DescendantsAndSelf().OfType<Item>())
                        .Where(item => item.TypeId == "hmi_graphic_template")
                        .Distinct()
                        .Select(item => item.GetDocument())
                        .OfType<HmiGraphicTemplate>().ToList();

                    // No need to continue if there are no relevant templates to search.
                    if (templates.Count == 0)
                        return;

                    foreach (HmiGraphicTemplate template in templates)
                    {
                        // Path and name are computed once per template and shared by all results
                        // from its gadgets.
                        string path = BaseCommandsImplGlobalSearch.GetItemPath(template.ParentItem);
                        string templateName = template.TemplateName;

                        // Match pages in this template.
                        foreach (GraphicEditorPage page in template.EditorPages.OfType<GraphicEditorPage>())
                        {
                            // And match gadgets on those pages.
                            foreach (GadgetBase gadget in page.Gadgets)
                            {
                                // Match the paths of the gadget's HMI link properties.
                                foreach (PropertyDefinitionBase<HmiLinkBase> linkProperty in HmiGadgetManager.Current.HmiLinkProperties)
                                {
                                    // Not every link property applies to every gadget type, so
                                    // undefined ones are skipped before Get.
                                    if (!linkProperty.IsDefinedFor(gadget))
                                        continue;

                                    HmiLinkBase globalSearchLink = linkProperty.Get(gadget);
                                    if (globalSearchLink == null)
                                        continue;

                                    // Only the link's PathPreview text is matched; links with a
                                    // null or empty preview cannot match.
                                    string pathToTest = globalSearchLink.PathPreview;
                                    if (string.IsNullOrEmpty(pathToTest))
                                        continue;

                                    if (searchRegex.IsMatch(pathToTest))
                                    {
                                        // Found a match!
                                        AddGadgetToSearchResult(gadget, template.ParentItem, path, templateName);
                                        break; // Just add this gadget once per search
                                    }
                                }
                            }
                        }
                    }
                },
            },
            param => true);

        /// <summary>
        /// Handles results whose source item holds a graphic template: opens its editor, then asks
        /// the editor to select the gadget stored in the result.
        /// </summary>
        [CommandImplementation]
        private static ICommand m_ShowGlobalSearchResultCommandImplementation = new RoutedCommandModel<GlobalSearchResult>(
            BaseCommands.ShowGlobalSearchResult,
            async (result) =>
            {
                // Only results from graphical templates are handled here.
                if (!(result.SourceItem.GetDocument() is HmiGraphicTemplate))
                    return;

                // Awaited so that the editor lookup below runs after opening has completed.
                await result.SourceItem.Invoke(SolutionItemCommands.OpenEditor);

                // We may find a global search link on the selected gadget...
                if (!(result.SourceObject is GadgetBase selectedGadget))
                    return;

                // Get the editor.
                if (!(OpenEditorCommandContract.TryGetEditor(result.SourceItem) is ICommandable gadgetEditor))
                    return;

                // Select the gadget in the editor
                try
                {
                    // Searches the editor's ICommandable registrations for the one attached to
                    // SelectGadgetInTemplate and uses it as an ICommand.
                    var selectGadgetCommand = (ICommand)GlobalContext.LookupManager.GetLookup(gadgetEditor, true)["ICommandable"]
                        .OfType<IRoutedCommandAttacheable>()
                        .FirstOrDefault(r => r.Command == HmiGraphicEditorCommands.SelectGadgetInTemplate);
                    // CanExecute is checked first, so a gadget the editor rejects is simply not
                    // selected.
                    if (selectGadgetCommand != null && selectGadgetCommand.CanExecute(selectedGadget))
                        selectGadgetCommand.Execute(selectedGadget);
                }
                catch (ArgumentOutOfRangeException)
                {
                    // A target gadget could not be identified in this template, so we are done here.
                    return;
                }
            },
            SolutionRules.GlobalSolutionCommandCanExecuteAnyModePredicate);

        /// <summary>
        /// Stores the gadget itself as SourceObject, which the show-result command uses to select
        /// it; Path is the template item's path.
        /// </summary>
        private static void AddGadgetToSearchResult(GadgetBase gadget, Item templateItem, string path, string templateName)
        {
            GlobalSearchCommandContract.Results.Add(new GlobalSearchResult()
            {
                ScopeTypeText = GT._("HMI Graphic Editor"),
                SourceObjectName = gadget.GetName(),
                SourceObject = gadget,
                SourceItem = templateItem,
                SourceObjectType = GT._("HMI Graphic Gadget"),
                Path = path
            });
        }

        #endregion Global Search Commands

        #region Go To (Trace Entry) Commands

        /// <summary>
        /// Transient flag, false by default, defined for trace entries; when it is set, Go To does
        /// not open a graphical template for the entry.
        /// </summary>
        [ItemDefinition, Definition(typeof(CommonTraceEntryContent))]
        public static readonly PropertyDefinitionBase<bool> IgnoreGraphicalTemplate =
                PropertyDefinitions.DefineSimple<bool>(
                    "HmiGraphicEditor.BaseCommands.GoTo.IgnoreGraphicalTemplate",
                    false,
                    null,
                    PropertyFlags.Transient);

        /// <summary>
        /// Finds the graphic template in the trace's item chain, opens it, and asks its editor to
        /// select the gadget at the trace's line and column.
        /// </summary>
        [CommandImplementation]
        private static ICommand m_BaseGoToCommandImplementation = new RoutedCommandModel<CommonTraceEntryContent>(
            BaseCommands.GoTo,
            async (trace) =>
            {
                // Get the first template on the item's hierarchy
                Item templateItem = null, itemDescent = null;
                // Walks SubItems in order. A graphic template item becomes the candidate. After a
                // template has been seen, a later item whose document is an IHmiTemplate clears
                // the candidate. Example: [T, X] with X an IHmiTemplate leaves no candidate, and
                // [T1, X, T2] ends with T2.
                foreach (Item item in trace.SubItems.OfType<Item>())
                {
                    if (item.IsItem("hmi_graphic_template"))
                    {
                        itemDescent = null;
                        templateItem = item;
                    }
                    else if (templateItem != null || itemDescent != null)
                    {
                        if (item.GetDocument() is IHmiTemplate)
                        {
                            templateItem = null;
                            itemDescent = item;
                        }
                    }
                }

                // No candidate means the trace does not point into a graphic template, so nothing
                // is opened.
                if (templateItem == null)
                    return;

                // The trace entry asks not to open the graphical template
                if (IgnoreGraphicalTemplate.Get(trace))
                    return;

                // Opening is awaited before TryGetEditor, so the editor is looked up after opening
                // has completed.
                await templateItem.Invoke(SolutionItemCommands.OpenEditor);

                if (!(OpenEditorCommandContract.TryGetEditor(templateItem) is ICommandable templateEditor))
                    return;

                // No need to proceed any futher if this trace has no line and column position
                if (trace.Line < 0 && trace.Column < 0)
                    return;

                // Ask the template editor to select the gadget at this position
                var gotoPosition = new Tuple<int, int>(trace.Line, trace.Column);

                try
                {
                    // Looks up the editor's command registration for SelectGadgetByIndex; a
                    // missing registration or a refused CanExecute leaves the editor open with no
                    // selection.
                    var selectByIndexCommand = (ICommand)GlobalContext.LookupManager.GetLookup(templateEditor, true)["ICommandable"]
                        .OfType<IRoutedCommandAttacheable>()
                        .FirstOrDefault(r => r.Command == HmiGraphicEditorCommands.SelectGadgetByIndex);
                    if (selectByIndexCommand != null && selectByIndexCommand.CanExecute(gotoPosition))
                        selectByIndexCommand.Execute(gotoPosition);
                }
                catch (ArgumentOutOfRangeException)
                {
                }
            },
            delegate (CommonTraceEntryContent trace)
            {
                return SolutionRules.GlobalSolutionCommandCanExecuteAnyModePredicate(trace);
            }
        );
        #endregion Go To (Trace Entry) Commands

        #region Copy & Paste Commands

        /// <summary>
        /// Serializable holder for one image snapshot string, stored in the command workspace
        /// between copy and paste.
        /// </summary>
        [SerializationGuid("E04FA8DC-8C3A-4D8F-B8B4-687D7A083D18")]
        private class CopyPasteContentData : IRalrovoSerializable
        {
            /// <summary>
            /// Holds the encoded snapshot; stays null when built with the parameterless constructor
            /// until ReadFrom sets it.
            /// </summary>
            private string m_Value;

            string IRalrovoSerializable.DefaultName => GetType().Name;

            /// <summary>
            /// The type id comes from the SerializationGuid attribute on this class.
            /// </summary>
            Guid IRalrovoSerializable.TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

            public string Value => m_Value;

            public CopyPasteContentData(string value)
            {
                m_Value = value;
            }

            /// <summary>
            /// Parameterless constructor that leaves Value null until ReadFrom fills it.
            /// </summary>
            public CopyPasteContentData()
            {

            }

            /// <summary>
            /// A null value writes no attribute, and ReadFrom then reads the default null back, so
            /// the round trip keeps null.
            /// </summary>
            void IRalrovoSerializable.WriteTo(IWriter writer)
            {
                if (m_Value != null)
                    writer.WriteValueAsAttribute<string>("http://dev.vendor.example/shark-ide-2", "value", m_Value);
            }

            void IRalrovoSerializable.ReadFrom(IReader reader)
            {
                m_Value = reader.ReadValueAsAttribute<string>("http://dev.vendor.example/shark-ide-2", "value", null);
            }
        }

        /// <summary>
        /// At the operation-checked stage of an allowed Copy, snapshots every image resource among
        /// the targets and their descendants, so images inside copied folders are included.
        /// </summary>
        [CommandImplementation]
        private static ICommand m_CopyCommandImplementation_CopyHmiGraphicRelatedData = CommandFactory.CreateCompound<ICopyPaste>(
            "ISelectable",
            BaseCommands.Copy,
            new ContractCommandPartColl<ICopyPaste, object>()
            {
                RC.When(CopyPasteCommandContract.TargetsDetermined),
                CopyPasteCommandContract.OperationChecked,
                (targets, par) =>
                {
                    if (CommandContext.CurrentToken.IsCancellationRequested || !CopyPasteCommandContract.IsOperationAllowed())
                        return;

                    foreach (var item in CopyPasteCommandContract.GetUnwrappedTargets().OfType<Item>().SelectMany(x => x.DescendantsAndSelf().OfType<Item>()))
                    {
                        if (item.IsItem("hmi_resources_image"))
                            HandleCopyImageResource(item);
                    }
                },
            },
            delegate(IEnumerable<ICopyPaste> targets, object par)
            {
                return true;
            });

        /// <summary>
        /// Runs after Copy and unsets the snapshot Guid on the same items, so the Guid stays on the
        /// source items only while the command runs.
        /// </summary>
        [CommandImplementation]
        private static ICommand m_CopyCommandFinalizer_CopyHmiGraphicRelatedData = CommandFactory.CreateFinalizer<object>(BaseCommands.Copy,
            delegate(object par)
            {
                foreach (var item in CopyPasteCommandContract.GetUnwrappedTargets().OfType<Item>().SelectMany(x => x.DescendantsAndSelf().OfType<Item>()))
                {
                    if (item.IsItem("hmi_resources_image"))
                        HmiResourceItemProperties.CopyPasteContentGuidProperty.Set(item, PropertyDefinitionBase.UnsetValue);
                }
            });

        /// <summary>
        /// After Paste, handles each pasted image resource listed under "actedItems" in the
        /// workspace; if that entry is missing or is not an IEnumerable&lt;Item&gt;, nothing
        /// happens.
        /// </summary>
        [CommandImplementation]
        private static ICommand m_PasteCommandFinalizer_CodeunitPasteMetadata = CommandFactory.CreateFinalizer<object>(BaseCommands.Paste,
            delegate (object param) {
                if (CommandContext.Current.Workspace.TryGetValue("actedItems", out object actedItemsObject)
                    && actedItemsObject is IEnumerable<Item> actedItems)
                {
                    foreach(Item item in actedItems)
                    {
                        if (item.IsItem("hmi_resources_image"))
                            HandlePasteImageResource(item);
                    }
                }
            });

        /// <summary>
        /// Links the item to a workspace snapshot of its image through a new Guid stored on the
        /// item. Nothing is stored when the item has no source or the snapshot is null.
        /// </summary>
        private static void HandleCopyImageResource(Item item)
        {
            //need to serialize the image itself, way to go is create snapshot, then save the value to the serialized word

            Uri source = HmiResourceItemProperties.SourceProperty.Get(item);
            if (source != null)
            {
                string imageData = HmiResourceInfo.CreateResourceSnapshot(source);
                if (imageData != null)
                {
                    // A new Guid per copied image keeps snapshots in the same workspace from
                    // sharing a key.
                    Guid id = Guid.NewGuid();
                    HmiResourceItemProperties.CopyPasteContentGuidProperty.Set(item, id);

                    // The key is the Guid's string form, which HandlePasteImageResource rebuilds
                    // from the item's property to find the snapshot.
                    CommandContext.Current.Workspace.Add(id.ToString(), new CopyPasteContentData(imageData));
                }
            }
        }

        /// <summary>
        /// Recreates the image file for a pasted resource from its snapshot, points the item at the
        /// new file, clears the Guid and registers the resource.
        /// </summary>
        private static void HandlePasteImageResource(Item item)
        {
            // Guid.Empty means no snapshot is linked to this item, so it is left untouched.
            Guid contentId = HmiResourceItemProperties.CopyPasteContentGuidProperty.Get(item);
            if (contentId != Guid.Empty)
            {
                //we have to write the image file named <resourceId>_<imageFilename><extension>
                Guid id = ItemProperties.IdProperty.Get(item);
                // The relative source is unescaped before the extension is taken. Example:
                // "img/My%20Logo.png" gives ".png".
                String extension = Path.GetExtension(
                    Uri.UnescapeDataString(HmiResourceItemProperties.RelativeSourceProperty.Get(item).OriginalString));
                string name = ItemProperties.NameProperty.Get(item);
                string definitionStreamDirectory = ItemProperties.NearestDefinitionStreamDirectoryProperty.Get(item);
                // The resources directory belongs to the item's nearest definition stream
                // directory, so the new file sits beside that definition.
                DirectoryInfo directory = HmiResourcesManager.Current.GetCreateResourcesDirectory(definitionStreamDirectory);
                //wait for item for determine correct resource directory, create it if not exists
                string fileName = String.Format("{0}_{1}{2}", id, name, extension);
                // Example: id a1b2…, name "Logo" and extension ".png" give "a1b2…_Logo.png" in
                // that directory.
                FileInfo targetFile = directory.GetFileInfo(fileName);

                // If the workspace has no CopyPasteContentData under the id, no file is written,
                // but the relative source is still redirected below.
                if (CommandContext.Current.Workspace.TryGetValue(contentId.ToString(), out var value) && value is CopyPasteContentData)
                {
                    string content = ((CopyPasteContentData)value).Value;
                    if (content != null)
                    {
                        // FileMode.Create replaces an existing file of the same name.
                        targetFile.PerformActionSafe(fs =>
                            {
                                if (fs != null)
                                {
                                    byte[] arrayFromPool = null;
                                    int length = 0;

                                    try
                                    {
                                        // Decodes the base64 text into a pooled buffer; length is
                                        // the number of decoded bytes, and the rented array may be
                                        // longer.
                                        arrayFromPool = Base64Helpers.GetDecodedBase64(content.AsSpan(), ArrayPool<byte>.Shared, out length);

                                        // The stream is limited to the first length bytes, so the
                                        // unused tail of the rented array is never read.
                                        using var sourceStream = new MemoryStream(arrayFromPool, 0, length, false);
                                        // The snapshot is gzip-compressed, so it is decompressed
                                        // straight into the target file.
                                        using var stream = new GZipStream(sourceStream, CompressionMode.Decompress);
                                        stream.CopyTo(fs);
                                    }
                                    finally
                                    {
                                        // The buffer goes back to the shared pool in finally, even
                                        // when decoding or decompression throws.
                                        if (!(arrayFromPool is null))
                                            ArrayPool<byte>.Shared.Return(arrayFromPool);
                                    }
                                }
                            },
                            FileMode.Create,
                            FileAccess.Write,
                            FileShare.Inheritable);
                    }
                }

                // The stored relative source points at the new file, relative to the definition
                // stream directory.
                HmiResourceItemProperties.RelativeSourceProperty.Set(item, targetFile.FullName.CreateRelativeUri(definitionStreamDirectory));
                //invalidate copied data
                HmiResourceItemProperties.CopyPasteContentGuidProperty.Set(item, PropertyDefinitionBase.UnsetValue);
                //do whatever necessary to set resource cache
                HmiResourcesManager.Current.RegisterPastedImageResource(item);
            }
        }

        #endregion Copy & Paste Commands
    }
}
