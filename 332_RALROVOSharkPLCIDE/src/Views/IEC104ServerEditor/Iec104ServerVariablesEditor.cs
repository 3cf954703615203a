/*
 * Shows the child items of one wrapped IEC 104 server item as a list of Iec104ServerVariableView
 * rows and keeps that list in step with the item's Children collection. The selection state of
 * those rows is pushed into a lookup: when no row is selected, the parent editor's item is
 * published as the selection. That lookup is attached to the parent editor's lookup while this
 * view is active. The add command opens a variable dialog that filters candidates with the IEC 104
 * type validators. It then creates one datapoint child per chosen variable, each with a unique
 * name and the next free address. Dispose detaches the Children handler and the lookup
 * subscription.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Communication;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Definitions.Plugin.View;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View.Filtering;
using RALROVO.ApplicationModel.View.Sorting;
using RALROVO.Controls.Wpf.SubPropertyGrid;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.ExecutableImage.Communications;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.ModBus;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Compile;
using RALROVO.SharkPLC.IDE.Definitions.Controls.Dialog.ViewModel;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.Persistence.Document.Plugin;
using RALROVO.SharkPLC.IDE.Definitions.Plugin;
using RALROVO.SharkPLC.IDE.Definitions.Process;
using RALROVO.SharkPLC.IDE.Definitions.Services;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using static RALROVO.SharkPLC.IDE.Definitions.SolutionModel.DataPointProperties;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers;
using ValidationResult = RALROVO.SharkPLC.IDE.Definitions.Validation.ValidationResult;
using RALROVO.SharkPLC.IDE.Definitions.View;
using RALROVO.SharkPLC.IDE.Definitions.View.ModBus;
using RALROVO.SharkPLC.IDE.View.DataPointDialog;
using RALROVO.SharkPLC.IDE.View.IecCryptDialog;
using RALROVO.SharkPLC.IDE.Definitions.Persistence.Document.Patching;
using RALROVO.SharkPLC.IDE.Definitions.SolutionExplorer;
using RALROVO.SharkPLC.IDE.Definitions.ViewModel.Solution;
using RALROVO.SharkPLC.IDE.Solution;
using RALROVO.SharkPLC.IDE.Views.ChannelEditor;
using RALROVO.SharkPLC.IDE.Controls;
using RALROVO.SharkPLC.IDE.Views.Dialog;
using Esgtext=RALROVO.Core.Gettext.GT;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870;
using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog;
using RALROVO.SharkPLC.IDE.Definitions.Hw.Base;

namespace RALROVO.SharkPLC.IDE.Views.IEC104ServerEditor
{
    /// <summary>
    /// Row view model for the server's variable list; each instance subscribes to the wrapped
    /// item's Children in its constructor, so Dispose must run to drop that handler.
    /// </summary>
    public class Iec104ServerVariablesEditor : ListViewModelBase<Iec104ServerVariableView>, IActivable, IChild<object>, ICopyPaste, IGuiContextProvider, IFocusable, ICommandable, IColumnProvider, IDisposable
    {
        private static readonly DefinitionManager m_Definition = DefinitionManager.Current;

        public const string DataGridSessionKey = "Iec104ServerEditor_VariablesEditor";

        /// <summary>
        /// Disposed in Dispose; its callback drives m_ChangeContextTracker whenever the
        /// "ISelectable" value of m_Lookup changes.
        /// </summary>
        private IDisposable m_LookupSubscription = null;
        private LookupBase m_Lookup = null;
        private DataGridSession m_DataGridSession = null;

        /// <summary>
        /// Assigned in InitializeLookup after the subscription is made; re-evaluates which object
        /// is published as selected.
        /// </summary>
        private ContextTracker m_ChangeContextTracker = null;

        public IParentInfo<object> ParentInfo { get; private set; }

        public Item WrappedItem { get; private set; }

        /// <summary>
        /// Lookup and commands are set up first; then a synthetic Reset replays the current
        /// children into rows before the live handler is attached, so rows exist from construction
        /// on.
        /// </summary>
        public Iec104ServerVariablesEditor(Item wrappedItem)
        {
            WrappedItem = wrappedItem;

            this.InitializeLookup();
            this.InitializeCommands();

            ContextsList.Add(this);

            ParentInfo = new ParentInfo();

            OnSourceChildrenCollectionChanged(WrappedItem.Children, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            WrappedItem.Children.CollectionChanged += OnSourceChildrenCollectionChanged;
        }

        /// <summary>
        /// Add and Replace append a row per new item at the end of Children, without using the
        /// source index. Remove and Replace drop the matching rows, and Reset rebuilds every row. A
        /// Move action matches none of these branches, so it leaves the rows as they are.
        /// </summary>
        private void OnSourceChildrenCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            if (args.NewItems != null)
            {
                if (args.Action == NotifyCollectionChangedAction.Add || args.Action == NotifyCollectionChangedAction.Replace)
                {
                    for (var i = 0; i < args.NewItems.Count; i++)
                    {
                        AddNewChild((Item)args.NewItems[i]);
                    }
                }
            }
            if (args.OldItems != null)
            {
                if (args.Action == NotifyCollectionChangedAction.Remove || args.Action == NotifyCollectionChangedAction.Replace)
                {
                    for (var i = 0; i < args.OldItems.Count; i++)
                    {
                        RemoveChild((Item)args.OldItems[i]);
                    }
                }
            }

            if (args.Action == NotifyCollectionChangedAction.Reset)
            {
                // Removing from the end means no remaining element shifts on each RemoveAt.
                while (Children.Count > 0)
                {
                    Children.RemoveAt(Children.Count - 1);
                }

                for (var i = 0; i < WrappedItem.Children.Count; i++)
                {
                    AddNewChild((Item)WrappedItem.Children[i]);
                }
            }
        }

        /// <summary>
        /// Matches by reference on WrappedItem and removes only the first match; an item with no
        /// row is a no-op.
        /// </summary>
        private void RemoveChild(Item item)
        {
            for (var i = 0; i < Children.Count; i++)
            {
                if (Children[i].WrappedItem == item)
                {
                    Children.RemoveAt(i);
                    return;
                }
            }
        }

        private void AddNewChild(Item item)
        {
            Children.Add(new Iec104ServerVariableView(item));
        }

        /// <summary>
        /// The lookup starts out with the wrapped item as the selected object; later changes to
        /// "ISelectable" trigger the tracker update.
        /// </summary>
        private void InitializeLookup()
        {
            m_Lookup = GlobalContext.LookupManager.GetLookup(this, x => new CompositeLookup(), true);
            m_Lookup.SetValue("ISelectable", new object[] { WrappedItem });
            m_LookupSubscription = m_Lookup.Subscribe<object>("ISelectable", (selected, args) =>
            {
                m_ChangeContextTracker.Update();
            });

            // Set while this code publishes the parent's item itself, so that a nested update
            // raised by that publish returns early unless some row is selected, instead of
            // publishing again.
            bool loopback = false;
            // The first delegate supplies the activity context registered under the selectable
            // adapter token, or null when none exists.
            m_ChangeContextTracker = new ContextTracker(() =>
            {
                KeyedSingletonActivityContext context;
                if (KeyedSingletonActivityContext.TryGet(ViewToViewModelAdapters.SelectableAdapterApplicationToken, out context))
                {
                    return context;
                }
                return null;
            }, () =>
            {
                if (m_Lookup != null)
                {
                    // True as soon as any row is selected; the scan stops at the first selected
                    // row.
                    bool bShouldSelect = false;
                    for (var i = 0; i < Children.Count; i++)
                    {
                        if (Children[i].IsSelected)
                        {
                            bShouldSelect = true;
                            break;
                        }
                    }

                    if (loopback)
                    {
                        if (!bShouldSelect) { return; }
                    }

                    // Both branches change the lookup inside one transaction on the global lookup.
                    using (var transaction = new LookupTransactionContext(GlobalContext.LookupManager.GlobalLookup))
                    {
                        if (bShouldSelect)
                        {
                            // With a selected row, this view publishes an empty selection.
                            m_Lookup.SetValue("ISelectable", new object[0]);
                        }
                        else
                        {
                            loopback = true;
                            // With no row selected, the selection falls back to the wrapped item
                            // of the parent Iec104ServerEditor.
                            m_Lookup.SetValue("ISelectable", new object[] { (this.ParentInfo.Parent as Iec104ServerEditor).WrappedItem });
                            loopback = false;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Async handler for the add command: it clears row selection, asks for variables, then
        /// appends one datapoint child per chosen variable.
        /// </summary>
        private async void AddDataPoints(object x)
        {
            // deselect children
            foreach (var v in this.Children.Where(v => v.IsSelected).ToList())
            {
                v.IsSelected = false;
            }

            // find the controller this server belongs to
            var deviceRef = (this.WrappedItem.Parents().WhereIsItem("controller").FirstOrDefault() as Item).GetRefSafe();

            var thisRef = this.WrappedItem.GetRef();

            // Collects the default-group validators for the datapoint Type property checked
            // against a VariableModel; the filter below runs them once per ASDU type.
            var validators = ValidationManager.Current
                .GetPropertyValidatorsForType(Definitions.Hw.Iec608705104DataPointParameters.TypeProperty, typeof(VariableModel),
                    null, new string[] { "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup" })
                .ToArray();

            // Accepts a variable only if some Iec104ASDUType has no validator reporting Error or
            // worse and at least one result that is not Ignored. For example, if a type yields
            // Ignored and Warning from two validators, the variable passes. If every type yields
            // only Ignored, or an Error somewhere, it is rejected. Wrappers without a variable
            // model, or with a null model, are rejected as well.
            var dialog_filter = new System.Func<IDialogItemWrapper, bool>(obj =>
            {
                if (obj is IDialogItemWrapperWithVariableModel objAsVariableWrapper)
                {
                    var vm = objAsVariableWrapper.Model;
                    if (vm == null) { return false; }
                    bool anyPotentiallyValid = false;
                    foreach (var type in Enum.GetValues(typeof(Iec104ASDUType)).Cast<Iec104ASDUType>())
                    {
                        bool anyValid = false;
                        bool anyInvalid = false;
                        foreach (var validator in validators)
                        {
                            var result = validator.Validate(vm, type);
                            if (result.Level >= ValidationResult.Levels.Error) { anyInvalid = true; break; }
                            else if (result != ValidationResult.Ignored) { anyValid = true; }
                        }
                        if (anyInvalid) { continue; }
                        else if (anyValid) { anyPotentiallyValid = true; break; }
                    }
                    if (anyPotentiallyValid == false) { return false; }
                    return true;
                }
                return false;
            });

            // The same filter is used for tree building and for both filter arguments of the
            // dialog; extended mode allows several variables to be picked at once.
            var variables = await AddDataPointDialog.Create(
                Definitions.VariableDialogManager.Current.BuildCategoricalVariableTreeForController(deviceRef, dialog_filter).Children,
                null,
                System.Windows.Controls.DataGridSelectionMode.Extended,
                dialog_filter,
                dialog_filter,
                thisRef).ShowAsync(Esgtext._("Select Variables"), null, null, false);

            // Cancelling the dialog returns no value, and nothing is created.
            if (variables.HasValue == false) { return; }

            var ctx = WrappedItem.GetContext();

            var deviceParameters = DeviceProperties.DeviceParameters.Get(WrappedItem);

            // Keeps only the first tuple element of each result, and of those only the
            // VariableModelReference instances; the number of datapoints created equals this
            // count.
            var varRefs = variables.Value.Select(t => t.Item1).OfType<VariableModelReference>().ToArray();
            // Highest address among existing datapoint children. New points get consecutive
            // addresses after it: with existing addresses 3 and 7, two new points get 8 and 9.
            // With no datapoints, numbering starts at 1.
            uint maxAddress = 0;
            foreach (var dp in WrappedItem.Children.WhereIsItem("hw.server.datapoint").Select(dp => DataPointProperties.DataPointParameters.Get(dp)))
            {
                uint addr = Iec608705104DataPointParameters.AddressProperty.Get(dp);
                if (addr > maxAddress) { maxAddress = addr; }
            }           

            // get unique names, check name for collision
            string[] preNames = new string[varRefs.Length];
            Item[] preItems = new Item[varRefs.Length];
            for (var i = 0; i < varRefs.Length; i++)
            {
                string name = "Element";
                var item = (Item)Factory.Current.Create("hw.server.datapoint", ItemProperties.NameProperty, name);
                preNames[i] = name;
                preItems[i] = item;
            }
            var uniqueNames = SolutionRules.DetermineNonCollidingNewNames(preItems, WrappedItem, preNames);

            // Each item is added to Children before its parameters are set, so the new row is
            // created through the collection handler. If an item's parameters are not the IEC 104
            // type, it stays unmapped, and it uses up no address.
            using (var transaction = new LookupTransactionContext(GlobalContext.LookupManager.GlobalLookup))
            {
                // create new elements
                for (var i = 0; i < varRefs.Length; i++)
                {
                    preItems[i].SetName(uniqueNames[i]);
                    WrappedItem.Children.Add(preItems[i]);
                    if (DataPointProperties.DataPointParameters.Get(preItems[i]) is Definitions.Hw.Iec608705104DataPointParameters dPParams)
                    {
                        Definitions.Hw.Iec608705104DataPointParameters.MappedVariableProperty.Set(dPParams, varRefs[i]);
                        Definitions.Hw.Iec608705104DataPointParameters.AddressProperty.Set(dPParams, ++maxAddress);
                    }
                }
            }
        }

        /// <summary>
        /// AddVariable is enabled only in the default editing mode. The sort commands are always
        /// enabled and apply their parameter to UserSort; a parameter that is not a SortBase
        /// arrives as null through the "as" cast.
        /// </summary>
        private void InitializeCommands()
        {
            CommandList.AddRange(new ICommand[]
            {
                new RoutedCommandModel<object>(Iec104ServerEditorCommands.AddVariable, AddDataPoints, x => EditingModes.Default.IsCurrent()),

                new RoutedCommandModel<object>(BaseCommands.Sort, x => RALROVO.ApplicationModel.View.Sorting.Helper.SetSort(this.UserSort, x as SortBase), x => true),
                new RoutedCommandModel<object>(BaseCommands.SortMultiselect, x => RALROVO.ApplicationModel.View.Sorting.Helper.SetSortMultiselect(this.UserSort, x as SortBase), x => true),
            });
        }
        public FilterBase CurrentFilter { get; private set; }
        public SortBase CurrentSort { get; private set; }
        public SortUnion UserSort { get; private set; }

        /// <summary>
        /// Pairs a row's wrapped item with the row itself; anything that is not an
        /// Iec104ServerVariableView fails the cast.
        /// </summary>
        private Tuple<object, IViewModel> TranslateIdataItem(object dataItem)
        {
            return Tuple.Create<object, IViewModel>(((Iec104ServerVariableView)dataItem).WrappedItem, (IViewModel)dataItem);
        }

        /// <summary>
        /// Re-runs sorting and filtering on the default view of Children; an
        /// OperationCanceledException during refresh is swallowed.
        /// </summary>
        private void IssueViewCollRefresh()
        {
            try
            {
                System.Windows.Data.CollectionViewSource.GetDefaultView(this.Children).Refresh();
            }
            catch (OperationCanceledException) { }
        }

        private void OnFilteringChanged(object xx, PropertyChangedEventArgs yy)
        {
            // Schedules the refresh through DelayedAction with a 100 delay under a key reserved
            // for filtering.
            DelayedAction.Add("Iec104ServerEditor_VariablesEditor_Filter", 100, () =>
            {
                IssueViewCollRefresh();
            });
        }

        private void OnSortingChanged(object xx, PropertyChangedEventArgs yy)
        {
            // Same as the filter handler, but under its own key, so sort and filter requests are
            // queued separately.
            DelayedAction.Add("Iec104ServerEditor_VariablesEditor_Sort", 100, () =>
            {
                IssueViewCollRefresh();
            });
        }

        /// <summary>
        /// Attaches this view's lookup as a child of the lookup of the nearest Iec104ServerEditor
        /// ancestor; it does nothing if the lookup or the ancestor is missing.
        /// </summary>
        protected override void OnActivated()
        {
            var lookup = m_Lookup;
            if (lookup == null) { return; }
            var endpoint = this.GetPredecessor<Iec104ServerEditor>();

            if (endpoint == null) { return; }
            var parentLookup = GlobalContext.LookupManager.GetLookup(endpoint, true);
            if (parentLookup != null)
            {
                parentLookup.AddChild(lookup);
            }
        }

        /// <summary>
        /// Reverses OnActivated by removing the lookup from the same ancestor's lookup, with the
        /// same early exits.
        /// </summary>
        protected override void OnDeactivated()
        {
            var lookup = m_Lookup;
            if (lookup == null) { return; }
            var endpoint = this.GetPredecessor<Iec104ServerEditor>();
            if (endpoint == null) { return; }
            var parentLookup = GlobalContext.LookupManager.GetLookup(endpoint, true);
            if (parentLookup != null)
            {
                parentLookup.RemoveChild(lookup);
            }
        }

        /// <summary>
        /// Columns come from the rules registered for this view model.
        /// </summary>
        public IObservableEnumerable<DataGridColumn> GetColumns(FrameworkElement view)
        {
            return ColumnProviderHelpers.GetColumnsFromRules(this, view);
        }

        /// <summary>
        /// Detaches from the source collection and ends the lookup subscription; after this,
        /// changes to Children no longer reach the rows.
        /// </summary>
        public void Dispose()
        {
            WrappedItem.Children.CollectionChanged -= OnSourceChildrenCollectionChanged;
            m_LookupSubscription?.Dispose();
        }

        #region ICopyPaste

        /// <summary>
        /// Copying is not supported; CanCopy returns false so callers that check it never reach
        /// this throw.
        /// </summary>
        public IRalrovoSerializable Copy()
        {
            throw new NotSupportedException();
        }

        public bool CanCopy()
        {
            return false;
        }

        /// <summary>
        /// Only Item payloads are pasted, into the wrapped item through SolutionRules; anything
        /// else is ignored.
        /// </summary>
        public void Paste(IRalrovoSerializable o)
        {
            if (o is Item itemToPaste)
            {
                SolutionRules.Paste(null, this.WrappedItem, itemToPaste);
            }
        }

        /// <summary>
        /// Mirrors Paste: true only for an Item that SolutionRules accepts under the wrapped item.
        /// </summary>
        public bool CanPaste(IRalrovoSerializable o)
        {
            return (o is Item itemToPaste && SolutionRules.CanPaste(null, this.WrappedItem, itemToPaste));
        }
        #endregion
    }
}
