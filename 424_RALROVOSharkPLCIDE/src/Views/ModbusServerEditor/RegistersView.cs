/*
 * Presents the Modbus server's register data points as a flat, sortable list view model.
 * OnChildrenCollectionChanged mirrors the base Children collection into FlatView, and the WPF
 * default view over FlatView is refreshed when filter or sort changes are scheduled. A per-view
 * composite lookup holds the current selection, and a subscription rewrites certain selections
 * into an editor-level or empty one. Commands add either a new register, numbered just after the
 * highest existing holding or input register, or variables chosen through the editor's dialog.
 * Dispose detaches the lookup and releases the subscription and grid session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Filtering;
using RALROVO.ApplicationModel.View.Sorting;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using static RALROVO.Core.Extensions.Collections;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Modbus;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.ModbusServerModel;
using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Controls;
using System.Collections.Specialized;
using System.Windows.Data;
using RALROVO.Controls.Wpf;
using System.Windows.Media.Imaging;

namespace RALROVO.SharkPLC.IDE.Views.ModbusServerEditor
{
	public partial class RegistersView : ListViewModelBase<ModbusServerEditorItemView>, IChild<Object>, IGuiContextProvider, IFocusable, ICommandable, IColumnProvider, IDisposable
	{
		private static readonly DefinitionManager m_Definition = DefinitionManager.Current;

        public const String DataGridSessionKey = "ModbusServerEditor_RegistersView";

        /// <summary>
        /// Kept in the same order as Children by OnChildrenCollectionChanged, so list indexes from
        /// the change events can be applied to it directly.
        /// </summary>
        private ObservableCollectionEx<ModbusServerEditorItemView> m_FlatView = new ObservableCollectionEx<ModbusServerEditorItemView>();

        private LookupBase m_Lookup;
        private IDisposable m_LookupSubscription;
        /// <summary>
        /// Translated once when the view is constructed and returned unchanged by Name.
        /// </summary>
        private string m_Name = GT._("Analogs");
        private DataGridSession m_DataGridSession;
        private ModbusServerEditorItemView m_ScrollIntoView;

        public string Name
        {
            get { return m_Name; }
        }

        public BitmapSource Icon
        {
            get { return BitmapCache.GetCreate("pack://application:,,,/RALROVO.SharkPLC.IDE.Definitions.Hw.Base;component/Resources/Images/modbusAnalogInOut_16_enabled.png", BitmapCachingOptions.None, true); }
        }

        public ModbusServerEditorItemView ScrollIntoView
        {
            get { return m_ScrollIntoView; } 
            // Raises a change with the target and then at once resets it to null, so the property
            // carries the item only for the duration of the notification and never keeps a stale
            // target.
            set
            {
                DoPropertyChange(ref m_ScrollIntoView, "ScrollIntoView", value);
                DoPropertyChange(ref m_ScrollIntoView, "ScrollIntoView", null);
            }
        }

        public ObservableCollectionEx<ModbusServerEditorItemView> FlatView
        {
            get { return m_FlatView; }
        }

        public RegistersView(Item rootNode)
        {
            // The lookup is obtained from the manager for this view instance and is seeded with
            // the root node as the initial selection.
            m_Lookup = GlobalContext.LookupManager.GetLookup<RegistersView, CompositeLookup>(this, x => new CompositeLookup(), true);
            m_Lookup.SetValue("ISelectable", new Object[] { rootNode });
            // When the selection has neither data points nor devices, it falls back to the
            // editor's wrapped item. When it mixes data points and devices, it is cleared. A
            // selection of only data points or only devices is left as it is.
            m_LookupSubscription = m_Lookup.Subscribe<Object>("ISelectable", (selected, args) =>
            {
                if(m_Lookup != null)
                {
                    // Both possible rewrites run inside a transaction on the global lookup.
                    using(new LookupTransactionContext(GlobalContext.LookupManager.GlobalLookup))
                    {
                        var items = selected.OfType<Item>();
                        if(!items.WhereIsItem("hw.server.datapoint").Any())
                        {
                            if(!items.WhereIsItem("hw.server.device").Any())
                            {
                                m_Lookup.SetValue("ISelectable", new Object[] { (ParentInfo.Parent as ModbusServerEditor).WrappedItem });
                            }
                        }
                        else
                        {
                            if(items.WhereIsItem("hw.server.device").Any())
                                m_Lookup.SetValue("ISelectable", new Object[0]);
                        }
                    }
                }
            });

            ContextsList.Add(this);

            // ParentInfo.Parent must resolve to a ModbusServerEditor for the selection fallback
            // and OnAddRegister, which cast it without a null check.
            ParentInfo = new ParentInfo();

            InitlializeCommands();
        }

        /// <summary>
        /// For Replace, the new items are inserted first, so the old ones have shifted right by
        /// NewItems.Count. For example, replacing one item at index 2 inserts at 2 and then removes
        /// at 2+1+0=3. Reset rebuilds FlatView from Children.
        /// </summary>
        protected override void OnChildrenCollectionChanged(NotifyCollectionChangedEventArgs args)
        {
            base.OnChildrenCollectionChanged(args);
            if (args.NewItems != null)
            {
                if (args.Action == NotifyCollectionChangedAction.Add || args.Action == NotifyCollectionChangedAction.Replace)
                {
                    for (int i = 0; i < args.NewItems.Count; i++)
                    {
                        m_FlatView.Insert(args.NewStartingIndex + i, (ModbusServerEditorItemView)args.NewItems[i]);
                    }
                }
            }

            if (args.OldItems != null)
            {
                if (args.Action == NotifyCollectionChangedAction.Remove || args.Action == NotifyCollectionChangedAction.Replace)
                {
                    for (int i = 0; i < args.OldItems.Count; i++)
                    {
                        int offset = (args.Action == NotifyCollectionChangedAction.Replace && args.NewItems != null) ? args.NewItems.Count : 0;
                        m_FlatView.RemoveAt(args.OldStartingIndex + offset + i);
                    }
                }
            }

            if (args.Action == NotifyCollectionChangedAction.Reset)
            {
                m_FlatView.Clear();
                m_FlatView.AddRange(Children);
            }
        }

        /// <summary>
        /// Creates a data point named "Element", gives it a name that does not collide under the
        /// root node, and appends it to the root's children. It then sets the point to
        /// HoldingRegister and, when another holding or input register point exists, sets its
        /// register to follow that one.
        /// </summary>
        private void OnAddRegister(String x)
        {
            
            String obj = "Element";

            Item newitem = (Item)Factory.Current.Create("hw.server.datapoint", ItemProperties.NameProperty, obj);
                             
            String name = SolutionRules.DetermineNonCollidingNewName(newitem, (ParentInfo.Parent as ModbusServerEditor).RootNode, obj);

            newitem.SetName(name);
            ((ParentInfo.Parent as ModbusServerEditor).RootNode as TreeModel).Children.Add(newitem);

            var parameters = DataPointProperties.DataPointParameters.Get(newitem) as ModbusDataPointParameters;
            if (parameters != null)
            {
                // Sorting by register ascending and taking the last match yields the register
                // point with the highest address. The new item is already in Children at this
                // stage, so it must be excluded here.
                var previous = ((ParentInfo.Parent as ModbusServerEditor).RootNode as TreeModel).Children.OrderBy(xx => ModbusDataPointParameters.RegisterProperty.Get(DataPointProperties.DataPointParameters.Get(xx))).Where(xx =>
                    {
                        if(!xx.Equals(newitem))
                        {
                            var functionCode = ModbusDataPointParameters.ModbusFunctionProperty.Get(DataPointProperties.DataPointParameters.Get(xx));
                            return functionCode == ModbusVariableType.HoldingRegister || functionCode == ModbusVariableType.InputRegister;
                        }
                        return false;
                    }).LastOrDefault() as Item;

                if(previous != null)
                {
                    var previousParameters = DataPointProperties.DataPointParameters.Get(previous) as ModbusDataPointParameters;
                    // Next free address is the previous register plus its register count: a point
                    // at 40 with count 1 gives 41. The ushort cast keeps only the low 16 bits in
                    // an unchecked context, so 65535 + 1 becomes 0.
                    ushort defaultRegister = (ushort)(ModbusDataPointParameters.RegisterProperty.Get(previousParameters) + CalculeRegisterCount(previousParameters));

                    ModbusDataPointParameters.RegisterProperty.Set(parameters, defaultRegister);
                }

                ModbusDataPointParameters.ModbusFunctionProperty.Set(parameters, ModbusVariableType.HoldingRegister);
            }
        }

        /// <summary>
        /// Does nothing unless the parent is a ModbusServerEditor. It passes the root node and its
        /// nearest "controller" ancestor to the shared add-variable routine, asking for holding
        /// registers.
        /// </summary>
        private async void OnAddVariable(object x)
        {
            var editor = ParentInfo.Parent as ModbusServerEditor;
            if(editor != null)
            {
                // Accepts only dialog entries that have a variable model with a type, and only if
                // that type has a Modbus server variable exporter.
                Func<IDialogItemWrapper, Boolean> validate = obj =>
                {
                    var withVariable = obj as IDialogItemWrapperWithVariableModel;
                    if(withVariable != null)
                        return withVariable.Type != null && DevicePrototypeFactory.Current.GetServerVariableExporter(ModbusServerProtocol.Key, withVariable.Type) != null;
                    return false;
                };
                var model = editor.RootNode;
                var controller = model.ParentsFirstOrDefault("controller");
                await ModbusServerEditor.AddVariableImplementation(model, controller, false, validate, ModbusVariableType.HoldingRegister, null);
            }
        }

        /// <summary>
        /// Every path returns 1 at present, so OnAddRegister places successive registers one
        /// address apart.
        /// </summary>
        private ushort CalculeRegisterCount(ModbusDataPointParameters dpParameters)
        {
            switch(ModbusDataPointParameters.SimpleTransformProperty.Get(dpParameters))
            {
                case ModbusDataPointSimpleTransform.Identity:
                    ModbusDataPointParameters.MappedVariableProperty.Get(dpParameters);
                    return 1;
            }
            return 1;
        }

        private void OnSort(object x)
        {
            // Passes the sort to UserSort; a value that is not a SortBase is passed as null.
            UserSort.SetSort(x as SortBase);
        }

        private void OnSortMultiselect(object x)
        {
            UserSort.SetSortMultiselect(x as SortBase);
        }

        private void InitlializeCommands()
        {
            // All four commands report themselves as always executable.
            CommandList.AddRange(new ICommand[4]
              {
                (ICommand) new RoutedCommandModel<string>(ModbusServerCommands.AddRegister, (Action<string>) OnAddRegister, (Func<string, bool>) (x => true)),
                (ICommand) new RoutedCommandModel<object>(ModbusServerCommands.AddVariable, (Action<object>) OnAddVariable, (Func<object, bool>) (x => true)),
                (ICommand) new RoutedCommandModel<object>(BaseCommands.Sort, (Action<object>) OnSort, (Func<object, bool>) (x => true)),
                (ICommand) new RoutedCommandModel<object>(BaseCommands.SortMultiselect, (Action<object>) OnSortMultiselect, (Func<object, bool>) (x => true))
              });
        }

        /// <summary>
        /// Does nothing if no child wraps target. Otherwise it clears every other selection and
        /// selects the match at once if it is active, or marks it to be selected when it loads. It
        /// then asks the list to scroll to it.
        /// </summary>
        internal void SelectElement(Item target)
        {
            var ch = Children.FirstOrDefault(xch => xch.WrappedItem == target);
            if(ch == null)
                return;

            foreach(var co in Children.Where(xch => xch.IsSelected)) co.IsSelected = false;
            if(ch.IsActive)
                ch.IsSelected = true;
            else
                ch.SelectOnLoad = true;
            ScrollIntoView = ch;
        }

        /// <summary>
        /// NoInlining keeps this override as its own frame when it is called through the JIT.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnFocused()
        {
            // Attaches this view's lookup under the parent's lookup, so its selection becomes
            // visible there. Dispose removes it again.
            LookupBase l = m_Lookup;
            if(l != null)
                ParentInfo.Lookup().AddChild(l);
        }
        #region IRefreshSortFilter

        /// <summary>
        /// Forces refresh of the list
        /// </summary>
        public void IssueViewCollRefresh()
        {
            // Refreshes the default collection view WPF keeps for FlatView, which reapplies its
            // sorting and filtering. A cancellation during the refresh is swallowed.
            try
            {
                (System.Windows.Data.CollectionViewSource.GetDefaultView(FlatView) as ListCollectionView).Refresh();
            }
            catch(OperationCanceledException)
            {
                ;
            }
        }

        public FilterBase CurrentFilter 
        { 
            get; 
            private set;
        }

        private void OnFilterPropertyChanged(Object xx, System.ComponentModel.PropertyChangedEventArgs yy)
        {
            // Filter and sort changes queue refreshes under separate keys with a delay of 100, so
            // the two are scheduled independently.
            DelayedAction.Add("ModbusServerEditor_RegistersView_Filter", 100,() => IssueViewCollRefresh());
        }

        public SortBase CurrentSort 
        { 
            get; 
            private set; 
        }

        public SortUnion UserSort
        {
            get;
            private set;
        }

        private void OnSortPropertyChanged(Object xx, System.ComponentModel.PropertyChangedEventArgs yy)
        {
            DelayedAction.Add("ModbusServerEditor_RegistersView_Sort", 100, () => IssueViewCollRefresh());
        }

        private Tuple<Object, IViewModel> TranslateIdataItem(Object dataitem)
        {
            // Pairs the model item with its view model. The cast throws for any data item that is
            // not a ModbusServerEditorItemView.
            return Tuple.Create<object, IViewModel>(((ModbusServerEditorItemView)dataitem).WrappedItem, (IViewModel)dataitem);
        }

        #endregion

        #region IChild

        public IParentInfo<Object> ParentInfo
        {
            get;
            private set;
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            // The lookup is removed from the parent before the field is nulled, and the selection
            // subscription closure checks m_Lookup for null, so later callbacks after disposal do
            // nothing.
            LookupBase l = m_Lookup;
            if(l != null)
                ParentInfo.Lookup().RemoveChild(l);
            m_Lookup = null;
            if(m_LookupSubscription != null)
            {
                m_LookupSubscription.Dispose();
                m_LookupSubscription = null;
            }
            if(m_DataGridSession != null)
            {
                m_DataGridSession.Dispose();
                m_DataGridSession = null;
            }
        }

        #endregion
    }
}
