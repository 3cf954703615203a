/*
 * Provides the commands of the data point table editor. They add data points picked from an HMI
 * variable dialog, add named groups, move items up or down among their siblings, and import or
 * re-import variables from the template's associated terminal. Add Data Point and Add Group each
 * have two bindings: one works on a selected tree item view and one on the editor itself. The
 * editor binding does nothing while any item view context is active. Every path that inserts items
 * first gives them an order index through the SetNew…OrderIndex helpers and only then adds them to
 * the target collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.ApplicationModel.View;
using System.Resources;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Hmi.Base.Definitions.ScadaLogic;
using RALROVO.SharkPLC.IDE.Definitions.DpTableTemplateModel;
using RALROVO.SharkPLC.IDE.ExportImport.Scada;
using RALROVO.SharkPLC.IDE.Views;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog;
using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CompilerModel;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using RALROVO.SharkPLC.IDE.ExportImport.Scada.Instance;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using System.Windows.Input;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.SCADAModel;
using RALROVO.SharkPLC.IDE.Hmi.Base.Views.Dialog;
using RALROVO.Core.IO;
using RALROVO.SharkPLC.IDE.Controls;
using RALROVO.SharkPLC.IDE.Util.Messages;
using RALROVO.SharkPLC.IDE.Definitions.Documents;
using RALROVO.SharkPLC.IDE.Definitions.View;
using RALROVO.SharkPLC.Compiler.Data;
using RALROVO.ApplicationModel.Logging;
using RALROVO.SCADA.Data.BasicDPProperties;
using RALROVO.SharkPLC.IDE.Hmi.Base;
using RALROVO.SharkPLC.IDE.Hmi.Base.Data;
using DataGridSelectionMode = System.Windows.Controls.DataGridSelectionMode;

namespace RALROVO.SharkPLC.IDE.Definitions.DpTableEditor
{
	/// <summary>
	/// Stateless holder of command fields marked CommandImplementation, plus the private helpers
	/// they share for building items, numbering them and importing terminal variables.
	/// </summary>
	public static class DpTableEditorCommandsImpl
	{
		#region Command implementations

		/// <summary>
		/// Format string with one placeholder, filled with the translated name of the target that
		/// could not be resolved; the terminal import passes "Terminal".
		/// </summary>
		private static readonly string ImportHmiVariables_NoTarget = GT._("HMI Import failed, unable to retrieve Associated {0}");

		/// <summary>
		/// Add Data Point menu item.
		/// </summary>
		[CommandImplementation]
		private static ICommand m_AddDataPointCommandImplementation_1_Item = CommandFactory.Create<DataPointTableEditorItemView, object>(
			"IContext", DpTableEditorCommands.AddDataPoint,
			async (itemViews, parameter) =>
			{
				// The editor is only resolved when exactly one item view is selected. The
				// can-execute also allows zero views, and in that case the command ends at the
				// next check.
				DataPointTableEditor editorView = null;

				if (itemViews != null && itemViews.Count() == 1)
					editorView = itemViews.First().RootView;

				if (editorView == null)
					return;

				DpTableTemplate template = editorView.WrappedItem;
				if (template == null)
					return;

				// Only Terminal templates produce a variable tree. Every other template type opens
				// the dialog with an empty item list, so nothing can be picked.
				var rootVariable = GetRootVariable(template);
				// This filter accepts every dialog item. It is used both as the visibility filter
				// and as the validation filter.
				var filterValue = new Func<IDialogItemWrapper, bool>(di => true);

				var selectDialog = rootVariable == null
					? SelectHmiVariableDialog.Create(new IDialogItemWrapper[0], selectionMode: DataGridSelectionMode.Single)
					: SelectHmiVariableDialog.CreateWithPreselectedLink(rootVariable.Children, null, selectionMode: DataGridSelectionMode.Single, visibilityFilter: filterValue, validationFilter: filterValue, saveObject: template.ParentItem.GetRefSafe());

				// The result has no value when the dialog is cancelled, and the command then ends
				// without changes.
				var selectResult = await selectDialog.ShowAsync(GT._("Add Data Point"));
				if (!selectResult.HasValue)
					return;

				foreach (var selectedItem in selectResult.Value)
				{
					// Selections that do not resolve to a device variable link, or that
					// CreateDataPointItem rejects, are skipped without notice.
					var variableLink = SelectHmiVariableDialog.GetHmiLinkFromDialogItem(selectedItem) as IHmiDeviceVariableLink;
					if (variableLink == null)
						continue;

					var newDataPoint = CreateDataPointItem(variableLink);
					if (newDataPoint == null)
						continue;

					// When the selected row is a data point, the new point goes directly after it
					// in the same collection, either the template root or the parent group's
					// children. When the selected row is a group, the new point is appended after
					// that group's data points.
					if (itemViews.First().WrappedItem.IsItem("dpt_data_point"))
					{
						//If data point does not have a parent group
						if (itemViews.First().WrappedItem.Parent == null)
						{
							// Example: the selected point has index 3. The new point gets 4, and
							// every sibling already at 4 or higher is shifted up, starting at 5.
							// The new point is added to the collection only after the shift, so it
							// is not shifted itself.
							SetNewDataPointOrderIndex(template.Items, itemViews.First().WrappedItem, newDataPoint);
							template.Items.Add(newDataPoint);
						}
						else //If data point has a parent group
						{
							SetNewDataPointOrderIndex(itemViews.First().WrappedItem.Parent.Children, itemViews.First().WrappedItem, newDataPoint);
							itemViews.First().WrappedItem.Parent.Children.Add(newDataPoint);
						}
					}
					else if (itemViews.First().WrappedItem.IsItem("dpt_group"))
					{
						// Inside a group, the new point follows the group's last data point, and
						// the nested groups are renumbered after it.
						SetNewDataPointOrderIndex(itemViews.First().WrappedItem.Children, newDataPoint);
						itemViews.First().WrappedItem.Children.Add(newDataPoint);
					}
				}
			},
			(itemViews, parameter) => (itemViews == null || itemViews.Count() <= 1) && SolutionRules.GlobalSolutionCommandCanExecutePredicate());

		/// <summary>
		/// Add Data Point menu item.
		/// </summary>
		[CommandImplementation]
		private static ICommand m_AddDataPointCommandImplementation_2_Editor = CommandFactory.Create<DataPointTableEditor, object>(
			"IContext", DpTableEditorCommands.AddDataPoint,
			async (editorViews, parameter) =>
			{
				//If minimum 1 DataPointTableEditorItemView is selected stop executing. This will disable the command if
				//one of the DataPointTableEditorItemView is selected in the tree view meanwhile DataPointTableEditor is selected in the tab manager.
				if (editorViews == null || editorViews.Count() != 1 || PredicateSources.AllContexts.Any(o => o is DataPointTableEditorItemView).Evaluate())
					return;

				// The guard above ensures exactly one editor view is present, so SingleOrDefault
				// cannot throw here.
				var editorView = editorViews.SingleOrDefault();
				if (editorView == null)
					return;

				DpTableTemplate template = editorView.WrappedItem;
				if (template == null)
					return;

				var rootVariable = GetRootVariable(template);
				var filterValue = new Func<IDialogItemWrapper, bool>(di => true);

				var selectDialog = rootVariable == null
					? SelectHmiVariableDialog.Create(new IDialogItemWrapper[0], selectionMode: DataGridSelectionMode.Single)
					: SelectHmiVariableDialog.CreateWithPreselectedLink(rootVariable.Children, null, selectionMode: DataGridSelectionMode.Single, visibilityFilter: filterValue, validationFilter: filterValue, saveObject: template.ParentItem.GetRefSafe());

				var selectResult = await selectDialog.ShowAsync(GT._("Add Data Point"));
				if (!selectResult.HasValue)
					return;

				foreach (var selectedItem in selectResult.Value)
				{
					var variableLink = SelectHmiVariableDialog.GetHmiLinkFromDialogItem(selectedItem) as IHmiDeviceVariableLink;
					if (variableLink == null)
						continue;

					var newDataPoint = CreateDataPointItem(variableLink);
					if (newDataPoint == null)
						continue;
					// At editor level, the point is appended after the last root data point, and
					// the root groups are renumbered to follow it.
					SetNewDataPointOrderIndex(template.Items, newDataPoint);
					template.Items.Add(newDataPoint);
				}
			},
			(editorViews, parameter) => editorViews != null && editorViews.Count() == 1 && SolutionRules.GlobalSolutionCommandCanExecutePredicate());

		/// <summary>
		/// Add Group menu item.
		/// </summary>
		[CommandImplementation]
		private static ICommand m_AddGroupCommandImplementation_1_Item = CommandFactory.Create<DataPointTableEditorItemView, object>(
			"IContext", DpTableEditorCommands.AddGroup,
			async (itemViews, parameter) =>
			{
				if (itemViews != null && itemViews.Count() == 1)
				{
					// Prompts for a name. A cancelled dialog yields null and nothing is added.
					var group = await CreateGroup();
					if (group == null)
						return;

					// Walks from the selected view up through its parents and takes the first
					// GroupView found. If the selection is itself a group, it is that group. The
					// new group is nested there; with no enclosing group it goes to the template
					// root.
					var groupView = RALROVO.ApplicationModel.ChildExtensions.Parents(itemViews.First()).Prepend(itemViews.First()).OfType<GroupView>().FirstOrDefault();
					if (groupView != null)
					{
						var wrappedGroupView = groupView.WrappedItem;
						// The new group is placed after the last child of any type. Existing
						// children keep their indices.
						SetNewGroupOrderIndex(wrappedGroupView.Children, group);
						wrappedGroupView.Children.Add(group);
					}
					else
					{
						var containingEditorView = itemViews.First().RootView;
						if (containingEditorView != null)
						{
							SetNewGroupOrderIndex(containingEditorView.WrappedItem.Items, group);
							containingEditorView.WrappedItem.Items.Add(group);
						}
					}
				}
			},
			(itemViews, parameter) => (itemViews == null || itemViews.Count() <= 1) && SolutionRules.GlobalSolutionCommandCanExecutePredicate());

		/// <summary>
		/// Add Group menu item.
		/// </summary>
		[CommandImplementation]
		private static ICommand m_AddGroupCommandImplementation_2_Editor = CommandFactory.Create<DataPointTableEditor, object>(
			"IContext", DpTableEditorCommands.AddGroup,
			async (editorViews, parameter) =>
			{
				// Same guard as the editor-level Add Data Point: the command is inert while a tree
				// item view is among the active contexts.
				if (editorViews == null || editorViews.Count() != 1 || PredicateSources.AllContexts.Any(o => o is DataPointTableEditorItemView).Evaluate())
					return;

				var editorView = editorViews.SingleOrDefault();
				if (editorView == null)
					return;

				var group = await CreateGroup();
				if (group == null)
					return;

				// The group gets the index after the highest one among the root items and is then
				// appended.
				SetNewGroupOrderIndex(editorView.WrappedItem.Items, group);
				editorView.WrappedItem.Items.Add(group);
			},
			(editorViews, parameter) => editorViews != null && editorViews.Count() == 1 && SolutionRules.GlobalSolutionCommandCanExecutePredicate());

		#region MoveUp

		/// <summary>
		/// Move Up menu command.
		/// </summary>
		[CommandImplementation]
		private static ICommand m_MoveUp_Editor = CommandFactory.Create<DataPointTableEditorItemView, object>(
			"IContext", BaseCommands.MoveUp,
			async (itemViews, parameter) =>
			{
				if (itemViews == null || itemViews.Count() == 0)
					return;

				// The selection is copied once, so the item list and the sibling-collection lookup
				// both see the same views.
				var itemViewsCopy = itemViews.ToArray();

				// GetItemsCollection supplies only the siblings of the same type under the same
				// parent. The move is therefore computed among data points or among groups of one
				// container, never across both.
				OrderIndexHelper.MoveUp(itemViewsCopy.Select(itemView => itemView.WrappedItem), DpTableItemProperties.OrderIndex, () => GetItemsCollection(itemViewsCopy));
			},
			(itemViews, parameter) =>
				{
					if (!SolutionRules.GlobalSolutionCommandCanExecutePredicate() || itemViews == null || itemViews.Count() == 0)
						return false;

					var itemViewsCopy = itemViews.ToArray();

					// Uses the same sibling collection as the execute handler, so the command is
					// enabled exactly when the helper reports that the move is possible.
					return OrderIndexHelper.CanMoveUp(itemViewsCopy.Select(itemView => itemView.WrappedItem), DpTableItemProperties.OrderIndex, () => GetItemsCollection(itemViewsCopy));
				}
			);

		#endregion

		#region MoveDown

		/// <summary>
		/// Move Down menu command.
		/// </summary>
		[CommandImplementation]
		private static ICommand m_MoveDown_Editor = CommandFactory.Create<DataPointTableEditorItemView, object>(
			"IContext", BaseCommands.MoveDown,
			async (itemViews, parameter) =>
			{
				if (itemViews == null || itemViews.Count() == 0)
					return;

				var itemViewsCopy = itemViews.ToArray();

				// Mirror of Move Up; the selected items and the sibling collection are built the
				// same way.
				OrderIndexHelper.MoveDown(itemViewsCopy.Select(itemView => itemView.WrappedItem), DpTableItemProperties.OrderIndex, () => GetItemsCollection(itemViewsCopy));
			},
			(itemViews, parameter) =>
				{
					if (!SolutionRules.GlobalSolutionCommandCanExecutePredicate() || itemViews == null || itemViews.Count() == 0)
						return false;

					var itemViewsCopy = itemViews.ToArray();

					return OrderIndexHelper.CanMoveDown(itemViewsCopy.Select(itemView => itemView.WrappedItem), DpTableItemProperties.OrderIndex, () => GetItemsCollection(itemViewsCopy));
				}
			);


		#endregion

		/// <summary>
		/// Import Hmi Variables From Terminal menu item.
		/// </summary>
		[CommandImplementation]
		private static ICommand m_ImportHmiVariablesFromTerminalCommandImplementation = new RoutedCommandModel<object>(DpTableEditorCommands.ImportHmiVariablesFromTerminal,
        dataTableItem =>
			{
				// The parameter must be an Item. If its document is not a DpTableTemplate, the
				// cast gives null and the import returns immediately.
				if (dataTableItem == null || !(dataTableItem is Item))
					return;
				// This menu import always runs in overwrite mode. The template's root items are
				// cleared when at least one importable variable is found.
				ImportHmiVariablesFromTerminal((dataTableItem as Item).GetDocument() as DpTableTemplate, true);
			},
			dataTableItem => dataTableItem != null && dataTableItem is Item && (dataTableItem as Item).TypeId == "dp_table_template" && SolutionRules.GlobalSolutionCommandCanExecutePredicate());

		#endregion

		/// <summary>
		/// ReImport HmiVariables menu command.
		/// </summary>
		[CommandImplementation]
		private static ICommand m_ReImportCommandImplementation = CommandFactory.Create<Item, object>
			(
				"IContext", SolutionItemCommandsSCADA.ReImportHmiVariables,
				(items, par) =>
				{
					// Yes keeps user changes, which means overwrite is false. No means overwrite
					// is true. A null result, the cancel choice, ends the command.
					bool? result = MessageBox.Show(GT._("Do you wish to keep user changes?"), GT._("HMI - Re-Import HMI variables"), RALROVO.Controls.Wpf.MessageBoxButton.YesNoCancel);
					if (result == null)
						return;

					bool overwrite = !result.Value;

					// Items of other types, and items whose document is not a DpTableTemplate, are
					// dropped before the import loop.
					var templates = items
							.WhereIsItem("dp_table_template")
							.Select(item => item.GetDocument())
							.OfType<DpTableTemplate>()
							.ToList();

					foreach (var template in templates)
					{
						// The types the can-execute accepts import from the associated terminal. Any other type throws.
						switch (template.TemplateType)
						{
							case HmiTemplateType.ProcessViewTemplate:
							case HmiTemplateType.Faceplate:
							case HmiTemplateType.ButtonFaceplate:
							case HmiTemplateType.Terminal:
								ImportHmiVariablesFromTerminal(template, overwrite);
								break;
							default:
								throw new ApplicationException();
						}
					}
				},
				(items, par) =>
				{
					// The command is enabled only when every item is a template, at least one
					// document is a DpTableTemplate, the solution predicate holds, and each
					// template has a resolved associated object and one of the four supported
					// types.
					if (items == null || items.Any() == false || items.All(item => item.TypeId == "dp_table_template") == false)
						return false;

					var templates = items.Select(i => i.GetDocument()).OfType<DpTableTemplate>().ToList();

					if (templates.Any() == false)
						return false;

					if (SolutionRules.GlobalSolutionCommandCanExecutePredicate() == false)
						return false;

					return templates.All(template => template.HasResolvedAssociatedObject() && (template.TemplateType == HmiTemplateType.ProcessViewTemplate
																								|| template.TemplateType == HmiTemplateType.Faceplate || template.TemplateType == HmiTemplateType.ButtonFaceplate
																								|| template.TemplateType == HmiTemplateType.Terminal));
				});

		#region Private methods

		/// <summary>
		/// Builds the selectable variable tree from the template's associated terminal. Every
		/// non-Terminal type yields null, which the callers treat as an empty choice.
		/// </summary>
		private static IDialogItemWrapperWithChildren GetRootVariable(DpTableTemplate dpTableTemplate)
		{
			switch (dpTableTemplate.TemplateType)
			{
				case HmiTemplateType.Terminal:
					return VariableDialogManager.Current.BuildCategoricalVariableTreeForTerminal(dpTableTemplate.AssociatedTerminal, null);
				default:
					return null;
			}
		}

		/// <summary>
		/// Returns null unless the link wraps a deferred link whose reference is a
		/// VariableModelReference. The name is the variable's user-friendly name, or the link's
		/// PathPreview when that name is blank. The other properties are copied from the SCADA,
		/// property-grid and metadata values stored on the variable element.
		/// </summary>
		private static DpTableItem CreateDataPointItem(IHmiDeviceVariableLink deviceVariableLink)
		{
			var innerLink = deviceVariableLink.InnerLink as IHmiDeferredLink;
			if (innerLink == null)
				return null;

			var variableLinkRef = innerLink.Reference as VariableModelReference;
			if (variableLinkRef == null)
				return null;

			var variableFriendlyName = SCADATemporaryProperties.UserFriendlyName.Get(variableLinkRef.Element);

			var newDataPoint = FactoryPrototype.Create(typeof(DpTableItem), "dpt_data_point",
				new object[]
				{
					ItemProperties.NameProperty, string.IsNullOrWhiteSpace(variableFriendlyName) ? deviceVariableLink.PathPreview : variableFriendlyName,
					DataPointItemProperties.VariableLink, deviceVariableLink,
					DataPointItemProperties.DataPointType, SCADATemporaryProperties.DataPointType_Temporary.Get(variableLinkRef.Element),
					DataPointItemProperties.StateMappings, SCADATemporaryProperties.StateMappings.Get(variableLinkRef.Element),
					DataPointItemProperties.CheckAlarmMin, SCADATemporaryProperties.CheckAlarmMin.Get(variableLinkRef.Element),
					DataPointItemProperties.CheckAlarmMax, SCADATemporaryProperties.CheckAlarmMax.Get(variableLinkRef.Element),
					DataPointItemProperties.AnalogOutputType, SCADATemporaryProperties.AnalogOutputType.Get(variableLinkRef.Element),
					DataPointItemProperties.CheckLowLimit, SCADATemporaryProperties.CheckLowLimit.Get(variableLinkRef.Element),
					DataPointItemProperties.CheckHighLimit, SCADATemporaryProperties.CheckHighLimit.Get(variableLinkRef.Element),
					DataPointItemProperties.Decrement, SCADATemporaryProperties.Decrement.Get(variableLinkRef.Element),
					DataPointItemProperties.Increment, SCADATemporaryProperties.Increment.Get(variableLinkRef.Element),
					DataPointItemProperties.AnalogButtons, SCADATemporaryProperties.AnalogButtons.Get(variableLinkRef.Element),
					DataPointItemProperties.Unit, PropertyGridRulesTemporaryProperties.Unit.Get(variableLinkRef.Element),
					DataPointItemProperties.DecimalPlaces, CommonMetadataProperties.DecimalPlaces.Get(variableLinkRef.Element),
					DataPointItemProperties.Min, CommonMetadataProperties.MinProperty.Get(variableLinkRef.Element),
					DataPointItemProperties.Max, CommonMetadataProperties.MaxProperty.Get(variableLinkRef.Element)
				});

			// Turns the configured prototype into a concrete DpTableItem. Its order index is left
			// for the caller to set.
			return newDataPoint.Instantiate<DpTableItem>();
		}

		/// <summary>
		/// Asks for a group name; the dialog's validator rejects empty or whitespace names. Returns
		/// null on cancel. The returned group has no order index yet.
		/// </summary>
		private static async Task<DpTableItem> CreateGroup()
		{
			var result = await ValueDialog<string>.Create(GT._("Name:"), String.Empty, (value) => Tuple.Create(!string.IsNullOrWhiteSpace(value), GT._("Group name should not be empty."))).
				ShowAsync(GT._("New Group"));

			if (!result.HasValue)
				return null;

			var dpTableItem = FactoryPrototype.Create(typeof(DpTableItem), "dpt_group",
				new object[]
				{
					ItemProperties.NameProperty, result.Value
				}
			).Instantiate<DpTableItem>();

			return dpTableItem;
		}

		/// <summary>
		/// Gives the new data points consecutive indices after the highest existing data point, or
		/// starting at 0 when there is none. All groups are then renumbered after them. Example:
		/// points at 0–2 and groups at 3 and 4, with two new points. The new points get 3 and 4,
		/// the counter reaches 5, and the groups become 6 and 7.
		/// </summary>
		private static void SetNewDataPointOrderIndex(System.Collections.IEnumerable items, params DpTableItem[] newDataPoints)
		{
			var lastItemWithPositionSet = items.OfType<DpTableItem>().WhereIsItem("dpt_data_point").OrderBy(dataPoint => DpTableItemProperties.OrderIndex.Get(dataPoint)).LastOrDefault();
			int currentTargetPosition = lastItemWithPositionSet == null ? 0 : DpTableItemProperties.OrderIndex.Get(lastItemWithPositionSet) + 1;

			foreach (var newItem in newDataPoints)
			{
				DpTableItemProperties.OrderIndex.Set(newItem, currentTargetPosition++);
			}

			var groups = items.OfType<DpTableItem>().WhereIsItem("dpt_group").OrderBy(group => DpTableItemProperties.OrderIndex.Get(group)).ToArray();
			int newGroupIndex = currentTargetPosition;
			foreach (var group in groups)
			{
				DpTableItemProperties.OrderIndex.Set(group, ++newGroupIndex);
			}
		}

		/// <summary>
		/// Inserts directly after the selected item. Every item at or above the new index is
		/// shifted up by one step, groups included, not only data points.
		/// </summary>
		private static void SetNewDataPointOrderIndex(System.Collections.IEnumerable items, DpTableItem selectedDataPoint, DpTableItem newDataPoint)
		{
			var index = DpTableItemProperties.OrderIndex.Get(selectedDataPoint);
			DpTableItemProperties.OrderIndex.Set(newDataPoint, ++index);
			var dataPoints = items.OfType<DpTableItem>().Where(item => DpTableItemProperties.OrderIndex.Get(item) >= index).OrderBy(item => DpTableItemProperties.OrderIndex.Get(item)).ToArray();
			foreach (var dataPoint in dataPoints)
			{
				DpTableItemProperties.OrderIndex.Set(dataPoint, ++index);
			}
		}

		/// <summary>
		/// Places the group after the item with the highest index, of any type, or at 0 in an empty
		/// collection. No other item is renumbered.
		/// </summary>
		private static void SetNewGroupOrderIndex(System.Collections.IEnumerable items, DpTableItem newGroup)
		{
			var lastItem = items.OfType<DpTableItem>().OrderBy(item => DpTableItemProperties.OrderIndex.Get(item)).LastOrDefault();
			int newIndex = lastItem != null ? DpTableItemProperties.OrderIndex.Get(lastItem) + 1 : 0;
			DpTableItemProperties.OrderIndex.Set(newGroup, newIndex);
		}

		/// <summary>
		/// Chooses the numbering rule by item type. Items that are neither data points nor groups
		/// are left unchanged.
		/// </summary>
		internal static void SetDpTableItemOrderIndex(System.Collections.IEnumerable items, DpTableItem dpTableItem)
		{
			if (dpTableItem.IsItem("dpt_data_point"))
				SetNewDataPointOrderIndex(items, dpTableItem);
			else if (dpTableItem.IsItem("dpt_group"))
				SetNewGroupOrderIndex(items, dpTableItem);
		}

		/// <summary>
		/// Returns null when the selection mixes item types or parents.
		/// </summary>
		private static IEnumerable<DpTableItem> GetItemsCollection(IEnumerable<DataPointTableEditorItemView> itemViewsCopy)
		{
			//All selected items must be of the same type
			var groupsByTypeName = itemViewsCopy.GroupBy(itemView => itemView.WrappedItem.TypeId);
			if (groupsByTypeName.Count() != 1)
				return null;

			//All selected items must have the same parent
			var groupsByParent = itemViewsCopy.GroupBy(itemView => itemView.WrappedItem.Parent);
			if (groupsByParent.Count() != 1)
				return null;

			// A null parent means the selection sits at the template root.
			var parent = groupsByParent.First().Key;
			var typeName = groupsByTypeName.First().Key;

			//If the items are inside a group return the group's children
			if (parent != null)
				return parent.Children.OfType<DpTableItem>().WhereIsItem(typeName).ToArray();

			//Otherwise return root elements of DpTableTemplate
			var firstItemView = itemViewsCopy.First();
			// At root level, the template is reached through the first view's root editor, and its
			// items are filtered to the selection's type.
			var rootView = firstItemView.RootView;

			var template = rootView.WrappedItem;
			var collection = template.Items.WhereIsItem(typeName).ToArray();
			return collection;
		}

        #endregion

        #region Import Hmi variables from Terminal

        /// <summary>
        /// Reads the terminal reference from the template's parent item. A reference that is
        /// present but unresolved reports an error and stops the import. A null reference is passed
        /// to the tree builder, and a null tree also ends the import.
        /// </summary>
        private static void ImportHmiVariablesFromTerminal(DpTableTemplate dpTableTemplate, bool overwrite)
		{
			if (dpTableTemplate == null)
				return;

			var terminalReference = DpTableTemplateSolutionItemProperties.AssociatedTerminalProperty.Get(dpTableTemplate.ParentItem);

			if (terminalReference != null && terminalReference.IsResolved == false)
			{
				CommonTaskHelpers.EmitError("HMI", SH.Format(ImportHmiVariables_NoTarget, GT._("Terminal")));
				return;
			}

			//create a copy of existing datapoints
			DpTableItem[] existingDataPoints = new DpTableItem[0];
			// When keeping user changes, the existing root-level data points are collected so that
			// their variables are not imported twice. Data points inside groups are not part of
			// this list.
			if (overwrite == false)
			{
				existingDataPoints = dpTableTemplate.Items.WhereIsItem("dpt_data_point").ToArray();
			}

			List<DpTableItem> newDataPoints = new List<DpTableItem>();

			var terminalWrapper = VariableDialogManager.Current.BuildCategoricalVariableTreeForTerminal(terminalReference, null);

			if (terminalWrapper == null)
				return;

			// Each DeviceWrapper child of the terminal tree is treated as a controller.
			// Controllers whose reference is unresolved contribute nothing.
			var controllerWrappers = terminalWrapper.Children.OfType<DeviceWrapper>().ToArray();
			foreach (var controllerWrapper in controllerWrappers)
			{
				if (controllerWrapper.ItemReference.IsResolved == false)
					continue;

				// Candidates are the controller's non-structured variables that have a resolved
				// reference and the SCADAImport flag set, with duplicate references removed.
				var linksForController = controllerWrapper.FlatChildren.OfType<VariableWrapper>().
					Where(variableWrapper => !variableWrapper.IsStructured).
					Select(variableWrapper => variableWrapper.ModelReference).
					Where(modelReference => modelReference.IsResolved).
					Where(modelReference => SCADATemporaryProperties.SCADAImport.Get(modelReference.Element) == true).
					Distinct().
					ToArray();

				// Only existing points whose link targets this controller are considered, so the
				// same variable under another controller still counts as new.
				DpTableItem[] existingDataPointsForController = existingDataPoints.Where(dataPoint => DataPointItemProperties.VariableLink.Get(dataPoint) != null && DataPointItemProperties.VariableLink.Get(dataPoint).ItemReference == controllerWrapper.ItemReference).ToArray();


				// Removes references that existing points already link to. Each remaining variable
				// is wrapped in a controller link and turned into a new data point.
				newDataPoints.AddRange(linksForController.
					Except(
						existingDataPointsForController.Select(dataPoint => DataPointItemProperties.VariableLink.Get(dataPoint)).
						Where(existingLink => existingLink != null).
						Select(existingLink => existingLink.InnerLink).
						OfType<IHmiDeferredLink>().
						Select(innerLink => innerLink.Reference).
						Where(vmr => vmr != null)).
					OfType<VariableModelReference>().
					Select(modelReference => CreateDataPointItem(new PlcVariableLink(controllerWrapper.ItemReference, new VariableModelLink(modelReference)))));
			}

			var newDataPointsArray = newDataPoints.ToArray();

			// When nothing new is found the template is left untouched, even in overwrite mode, so
			// the old items stay.
			if (newDataPointsArray.Length == 0)
				return;

			// Overwrite clears every root item, groups included, before numbering, so the imported
			// points start at index 0.
			if (overwrite)
			{
				dpTableTemplate.Items.Clear();
			}
			// Numbering happens before the items are added, so the new points follow the root data
			// points that remain and the root groups move behind them.
			SetNewDataPointOrderIndex(dpTableTemplate.Items, newDataPointsArray);
			dpTableTemplate.Items.AddRange(newDataPointsArray);
		}
		#endregion
	}
}
