/*
 * Provides a WPF dialog for choosing one or more of a controller's variables as data points, built
 * on SelectVariableDialogBase with an AddDataPointTool as its variable tree. Each selection change
 * in the tree reruns UpdateResult, which turns the selected wrappers into pairs of a
 * VariableModelReference and a LibraryElementReference for the variable's type. It then sets
 * Result, HasResult and ErrorMessage. An optional validation filter must accept every selected
 * wrapper before any result is produced. The static Create overloads build the tool either from
 * given root wrappers or from the categorical tree for a controller, with a preselected variable
 * looked up by FindPreselected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.ApplicationModel.View.Filtering;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.ImageParser.Utilities;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Views.SelectVariableDialog;
using static RALROVO.Core.Gettext.GT;

namespace RALROVO.SharkPLC.IDE.Views
{
    public class AddDataPointDialog: SelectVariableDialogBase<IEnumerable<Tuple<VariableModelReference,LibraryElementReference>>>,ILocallyCommandable
    {
        #region props

        /// <summary>
        /// Optional check applied to every selected wrapper; when null, any variable or data source
        /// selection is accepted.
        /// </summary>
        private Func<IDialogItemWrapper, bool> m_ValidationFilter;

        private string m_HintMessage;

        /// <summary>
        /// Cleared at the start of each result update and set only when the validation filter
        /// rejects the selection.
        /// </summary>
        private string m_ErrorMessage;

        public string ErrorMessage
        {
            get => m_ErrorMessage;
            set => DoPropertyChange(ref m_ErrorMessage, nameof(ErrorMessage), value);
        }

        public string HintMessage
        {
            get => m_HintMessage;
            set => DoPropertyChange(ref m_HintMessage, nameof(HintMessage), value);
        }

        /// <summary>
        /// Null if VariableTree is not an AddDataPointTool; both Create overloads always pass one.
        /// </summary>
        public AddDataPointTool AddDataPointTool=>VariableTree as AddDataPointTool;

        #endregion
        #region creation
        /// <summary>
        /// UpdateResult runs before m_ValidationFilter is assigned, so the first result is computed
        /// with no validation filter.
        /// </summary>
        private AddDataPointDialog(AddDataPointTool variableTree,Func<IDialogItemWrapper,bool> validationFilter):base(variableTree)
        {
            UpdateResult();
            InitializeCommands();
            m_ValidationFilter = validationFilter;
        }

        private void InitializeCommands()
        {
            // The execute part walks the current filter and all its descendants, clears each
            // value, and awaits any CommandContext the clear call returns, one after another.
            var command = new RoutedCommandModel<object>(BaseCommands.ClearFilterValues,async x=>
                                                        {
                                                                var ancestors=AddDataPointTool.CurrentFilter?.DescendantsAndSelf();
                                                                if (ancestors != null)
                                                                     foreach (var filterItem in ancestors)
                                                                         {
                                                                             if (((Helper.ClearFilterValue(filterItem)) as CommandContext) is { } context)
                                                                                 await context.AttachConfigureAwait();
                                                                         }
                                                        },
                                                               x=>
                                                                   {
                                                                       // The command is enabled only when some filter below
                                                                       // the current one is filtering and the flat view
                                                                       // shows no rows; it is disabled if the default view
                                                                       // is not a ListCollectionView.
                                                                       if (((CollectionViewSource.GetDefaultView(VariableTree.FlatView)) as ListCollectionView) is
                                                                           { } fileList)
                                                                           return Helper.AnyChildIsFiletring(AddDataPointTool.CurrentFilter) && fileList.Count<=0;
                                                                       return false;
                                                                   }
                                                                   );

            CommandList.AddRange(new ICommand[]{command});
        }

        protected override void UpdateResultInternal()
        {
            HasResult = false;
            Result = null;
            ErrorMessage = null;
            // Only wrappers that carry a variable model or a data source variable count; any other
            // selected item is dropped before validation.
            var children = SelectedViews.Select(view => view.WrappedItem).Where(item =>item is IDialogItemWrapperWithVariableModel ||item is IDialogItemWrapperWithDataSourceVariable).ToList();
            if (children.Count > 0)
            {
                // A single rejected item blocks the whole result, even in multi-selection mode.
                if (m_ValidationFilter == null || children.All(m_ValidationFilter))
                {
                    var selectedVariables = new List<Tuple<VariableModelReference, LibraryElementReference>>();
                    foreach (var selected in children)
                    {
                       if (selected is IDialogItemWrapperWithVariableModel itemWrapperWithVariableModel)
                        {
                            var modelReference = itemWrapperWithVariableModel.ModelReference;
                            // A variable whose type reference cannot be obtained is skipped
                            // without any error.
                            if (itemWrapperWithVariableModel.Type?.GetRefSafe() is { } typeReference)
                                selectedVariables.Add(Tuple.Create(modelReference, typeReference));
                        }
                        else
                        {
                            if (selected is IDialogItemWrapperWithDataSourceVariable itemWrapperWithDataSourceVariable)
                            {
                                string subItemPath=itemWrapperWithDataSourceVariable.FieldPath?.OptEscapedValue;
                                // The sub-item path is given a leading dot: "x.y" becomes ".x.y",
                                // ".x" stays as is, and a null or empty path becomes an empty
                                // string when the reference is built below.
                                if (!string.IsNullOrEmpty(subItemPath) && !subItemPath.StartsWith("."))
                                    subItemPath = $".{subItemPath}";
                                var modelReference = VariableModelReference.Create(itemWrapperWithDataSourceVariable.SharkVarId.AsCompound(),subItemPath??string.Empty,itemWrapperWithDataSourceVariable.ModuleName??string.Empty);
                                if (itemWrapperWithDataSourceVariable.Type is  { } hwVariable)
                                {
                                    var fullName=hwVariable.GetFullNameIdentifier();
                                    var moduleName = hwVariable.GetModuleName();
                                    var typeReference = LibraryElementReference.Create(fullName, moduleName ?? string.Empty);
                                    // Type references that do not resolve are left out, so a
                                    // selection of only such items yields no result.
                                    if (typeReference.IsResolved)
                                        selectedVariables.Add(Tuple.Create(modelReference, typeReference));
                                }
                            }
                        }
                    }
                    if (selectedVariables.Count > 0)
                    {
                        // In single selection mode only the first built pair is kept, even if
                        // several items were selected.
                        if (
                            DataSelectionMode == DataGridSelectionMode.Single)
                        {
                            Result = selectedVariables.Take(1).ToList();
                        }
                        else
                            Result = selectedVariables;
                        // Stores the first selected wrapper, not necessarily the one kept in
                        // Result, through the tool, which received saveRefer at creation.
                        AddDataPointTool.SavePath(children.FirstOrDefault());
                        HasResult = true;
                    }
                }
                else
                    if (m_ValidationFilter!=null)
                        ErrorMessage=_("Wrong variables are selected, please select something else");
            }
            
        }


        /// <summary>
        /// The base handler runs first, then the result is recomputed from the current selection.
        /// </summary>
        protected override void VariableTree_OnChildrenSelectionChanged(object sender, ChildrenSelectionEventArgs e)
        {
            base.VariableTree_OnChildrenSelectionChanged(sender, e);
            UpdateResult();
        }

        /// <summary>
        /// Selection mode, visibility filter, preselected item and saveRefer go to the tool; only
        /// the validation filter stays with the dialog.
        /// </summary>
        public static AddDataPointDialog Create(IEnumerable<IDialogItemWrapper> rootVariables, IDialogItemWrapper preselectedVariable =null, DataGridSelectionMode selectionMode=DataGridSelectionMode.Single, Func<IDialogItemWrapper,bool> visibilityFilter=null,Func<IDialogItemWrapper,bool> validationFilter=null,ItemReference saveRefer=null)
        {
            return new AddDataPointDialog(new AddDataPointTool(rootVariables,preselectedVariable,selectionMode,visibilityFilter,saveRefer),validationFilter);
        }


        /// <summary>
        /// Searches only the top-level wrappers and each one's FlatChildren, comparing
        /// value.Element with each wrapper's Model by Equals. It returns the first match, or null
        /// when value or its Element is null or nothing matches. A top-level match wins over a
        /// match among its children.
        /// </summary>
        public static IDialogItemWrapper FindPreselected(IEnumerable<IDialogItemWrapper> rootData,VariableModelReference value)
        {
            if (value == null)
                return null;
            var model = value.Element;
            if (model !=null)
                foreach (var child in rootData)
                {
                    if (child is IDialogItemWrapperWithVariableModel childWrapper)
                    {
                        if (Equals(@model, childWrapper.Model))
                            return child;
                    }
                    if (child is IDialogItemWrapperWithChildren childrenHolder)
                    {
                        var preselectedChild = childrenHolder.FlatChildren.OfType<IDialogItemWrapperWithVariableModel>().FirstOrDefault(ch => Equals(@model, ch.Model));
                        if (preselectedChild != null)
                            return preselectedChild;
                    }
                }
            return null;
        }
        /// <summary>
        /// This overload takes validationFilter before visibilityFilter, the reverse of the other
        /// Create, and passes them on in that overload's order.
        /// </summary>
        public static AddDataPointDialog Create(Item controller, VariableModelReference preselected=null, DataGridSelectionMode selectionMode=DataGridSelectionMode.Single, Func<IDialogItemWrapper,bool> validationFilter=null,Func<IDialogItemWrapper,bool> visibilityFilter = null,ItemReference saveRefer=null)
        {
            // Builds the controller's categorical variable tree; only its Children are used as
            // roots and as the search space for the preselected variable.
            var rootData=VariableDialogManager.Current.BuildCategoricalVariableTreeForController(controller);
            var preselectedWrapper = FindPreselected(rootData.Children, preselected);
           return  Create(rootData.Children,preselectedWrapper,selectionMode,visibilityFilter,validationFilter,saveRefer);
        }
        #endregion
    }
}
