/*
 * Backs an editor list of Modbus digital data points, mirroring the inherited Children collection
 * into FlatView in the same order so that a WPF collection view can sort and filter it. Commands
 * add a new coil data point under the editor's root node, pick a BOOL variable through the
 * editor's shared add-variable routine, or apply a user sort. Selection is published through a
 * composite lookup: a subscription rewrites invalid selections, OnFocused attaches the lookup to
 * the parent's lookup, and Dispose detaches it and releases the subscription. Members that cast
 * ParentInfo.Parent to ModbusServerEditor need that parent set before they run.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Infrastructure;
using Document = RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Infrastructure.Document;
using Lookup = RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Filtering;
using RALROVO.ApplicationModel.View.Sorting;
using RALROVO.Controls.Wpf;
using RALROVO.Core;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Modbus;
using RALROVO.SharkPLC.IDE.Controls;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.ModbusServerModel;
using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace RALROVO.SharkPLC.IDE.Views.ModbusServerEditor
{
	public partial class CoilsView : ListViewModelBase<ModbusServerEditorItemView>, IChild<object>, IGuiContextProvider, IFocusable, ICommandable, IColumnProvider, IDisposable
	{
		public const string DataGridSessionKey = "ModbusServerEditor_CoilsView";

		private static readonly DefinitionManager m_Definition = DefinitionManager.Current;

		/// <summary>
		/// Translated once, when the instance is created, and returned unchanged by Name.
		/// </summary>
		private string m_Name = GT._("Digitals");


		/// <summary>
		/// Set to null by Dispose, which is why the selection callback and OnFocused read it into a
		/// local and check for null first.
		/// </summary>
		private Lookup.LookupBase m_Lookup;

		private DataGridSession m_DataGridSession;

		/// <summary>
		/// Kept index-aligned with base.Children by OnChildrenCollectionChanged, its only writer.
		/// </summary>
		private RALROVO.Core.Collections.ObservableCollectionEx<ModbusServerEditorItemView> m_FlatView;
		private IDisposable m_LookupSubscription;
		public string Name
		{
			get
			{
				return m_Name;
			}
		}

		public BitmapSource Icon
		{
			get
			{
				return (global::RALROVO.Controls.Wpf.BitmapCache.GetCreate(string.Format("pack://application:,,,/RALROVO.SharkPLC.IDE.Definitions.Hw.Base;component/Resources/Images/" + "modbusDigitalInOut_16_enabled.png"), BitmapCachingOptions.OnLoad, true));
			}
		}

		public CoilsView(Document.Item rootNode)
		{
			m_FlatView = new global::RALROVO.Core.Collections.ObservableCollectionEx<ModbusServerEditorItemView>();
			m_Lookup = GlobalContext.LookupManager.GetLookup(this, (CoilsView x) => new Lookup.CompositeLookup(), true);
			// The root node becomes the initial selection before the subscription exists, so this
			// first value does not pass through the callback below.
			m_Lookup.SetValue("ISelectable", new object[1] { rootNode });
			// Selections with neither data points nor devices fall back to the parent editor's
			// wrapped item, and mixed selections of data points and devices are cleared. Data
			// points alone, or devices alone, are left as they are. For example, selecting one
			// data point together with its device empties the selection.
			m_LookupSubscription = m_Lookup.Subscribe("ISelectable", delegate (IEnumerable<object> selected, NotifyCollectionChangedEventArgs args)
			{
				Lookup.LookupBase lookupBase = m_Lookup;
				if (lookupBase != null)
				{
					// Changes are grouped in a transaction on the global lookup while the
					// selection is rewritten.
					using (new LookupTransactionContext(GlobalContext.LookupManager.GlobalLookup))
					{
						if (!selected.OfType<Document.Item>().WhereIsItem("hw.server.datapoint").Any())
						{
							if (!selected.OfType<Document.Item>().WhereIsItem("hw.server.device").Any())
							{
								lookupBase.SetValue("ISelectable", new object[1] { (ParentInfo.Parent as ModbusServerEditor).WrappedItem });
								return;
							}
						}
						else if (selected.OfType<Document.Item>().WhereIsItem("hw.server.device").Any())
						{
							lookupBase.SetValue("ISelectable", new object[0]);
						}
					}
				}
			});
			((global::System.Collections.Generic.IList<object>)ContextsList).Add(this);
			// The Parent of this fresh ParentInfo is read by the selection callback, OnAddCoil and
			// OnAddVariable.
			ParentInfo = new ParentInfo();
			InitializeCommands();
		}

		/// <summary>
		/// Add and Replace insert the new items at NewStartingIndex. Reset rebuilds FlatView from
		/// Children.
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
						((global::System.Collections.ObjectModel.Collection<ModbusServerEditorItemView>)m_FlatView).Insert(args.NewStartingIndex + i, (ModbusServerEditorItemView)args.NewItems[i]);
					}
				}
			}
			if (args.OldItems != null && (args.Action == NotifyCollectionChangedAction.Remove || args.Action == NotifyCollectionChangedAction.Replace))
			{
				for (int j = 0; j < args.OldItems.Count; j++)
				{
					((global::System.Collections.ObjectModel.Collection<ModbusServerEditorItemView>)m_FlatView).RemoveAt(args.OldStartingIndex + j + (args.Action == NotifyCollectionChangedAction.Replace && args.NewItems != null ? args.NewItems.Count : 0));
				}
			}
			if (args.Action == NotifyCollectionChangedAction.Reset)
			{
				((global::System.Collections.ObjectModel.Collection<ModbusServerEditorItemView>)m_FlatView).Clear();
				m_FlatView.AddRange((global::System.Collections.Generic.IEnumerable<ModbusServerEditorItemView>)base.Children);
			}
		}

		private void InitializeCommands()
		{
			// None of the four commands is ever disabled, because each can-execute delegate
			// returns true.
			CommandList.AddRange((ICommand)new RoutedCommandModel<string>(ModbusServerCommands.AddCoil, OnAddCoil, (string x) => true), (ICommand)new RoutedCommandModel<object>(ModbusServerCommands.AddVariable, OnAddVariable, (object x) => true), (ICommand)new RoutedCommandModel<object>(BaseCommands.Sort, OnSort, (object x) => true), (ICommand)new RoutedCommandModel<object>(BaseCommands.SortMultiselect, OnSortMultiselect, (object x) => true));
		}

		/// <summary>
		/// Leaves the current selection alone when target has no view in Children. Otherwise it
		/// deselects every child and then selects the match. A match that is not yet active is
		/// flagged to select itself when loaded.
		/// </summary>
		internal void SelectElement(Document.Item target)
		{
			ModbusServerEditorItemView modbusServerEditorItemView = ((global::System.Collections.Generic.IEnumerable<ModbusServerEditorItemView>)base.Children).FirstOrDefault((ModbusServerEditorItemView ch) => ch.WrappedItem == target);
			if (modbusServerEditorItemView == null)
			{
				return;
			}
			foreach (ModbusServerEditorItemView item in ((global::System.Collections.Generic.IEnumerable<ModbusServerEditorItemView>)base.Children).Where((ModbusServerEditorItemView ch) => ch.IsSelected))
			{
				item.IsSelected = false;
			}
			if (modbusServerEditorItemView.IsActive)
			{
				modbusServerEditorItemView.IsSelected = true;
			}
			else
			{
				modbusServerEditorItemView.SelectOnLoad = true;
			}
			ScrollIntoView = modbusServerEditorItemView;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void OnFocused()
		{
			Lookup.LookupBase lookupBase = m_Lookup;
			if (lookupBase != null)
			{
				// Attaching this lookup under the parent's lookup lets this list's selection count
				// while it has focus. Dispose performs the matching RemoveChild.
				ParentInfo.Lookup().AddChild(lookupBase);
			}
		}

		public void IssueViewCollRefresh()
		{
			try
			{
				// Cancellation raised during the refresh is swallowed, so callers such as the
				// delayed filter and sort handlers see no exception.
				CollectionViewSource.GetDefaultView(FlatView).Refresh();
			}
			catch (global::System.OperationCanceledException)
			{
			}
		}

		public FilterBase CurrentFilter { get; private set; }

		public SortBase CurrentSort { get; private set; }

		public SortUnion UserSort { get; private set; }

		private Tuple<object, IViewModel> TranslateIdataItem(object dataitem)
		{
			// Pairs the document item with its view model. Any object that is not a
			// ModbusServerEditorItemView makes the cast throw.
			return new Tuple<object, IViewModel>(((ModbusServerEditorItemView)dataitem).WrappedItem, (IViewModel)(object)dataitem);
		}

		public RALROVO.Core.Collections.IObservableList<ModbusServerEditorItemView> FlatView
		{
			get
			{
				return m_FlatView;
			}
		}

		public ModbusServerEditorItemView ScrollIntoView
		{
			get
			{
				return m_ScrollIntoView;
			}
			set
			{
				// The value is announced and then reset to null, so the field stays null and
				// assigning the same item again still raises a change and scrolls again.
				base.DoPropertyChange(ref m_ScrollIntoView, "ScrollIntoView", value);
				base.DoPropertyChange(ref m_ScrollIntoView, "ScrollIntoView", (ModbusServerEditorItemView)null);
			}
		}

		public IParentInfo<object> ParentInfo { get; private set; }

		private ModbusServerEditorItemView m_ScrollIntoView;

		private void OnAddCoil(string x)
		{
			string text = "Element";
			// The new item is created with the base name, then renamed to a name that does not
			// collide under the root node before it is added.
			Document.Item item = (Document.Item)(object)Factory.Current.Create("hw.server.datapoint", ItemProperties.NameProperty, text);
			string value = SolutionRules.DetermineNonCollidingNewName(item, (ParentInfo.Parent as ModbusServerEditor).RootNode, text);
			((object)item).SetName(value);
			RALROVO.Core.Collections.IObservableList<object> children = ((TreeModel)(ParentInfo.Parent as ModbusServerEditor).RootNode).Children;
			((global::System.Collections.Generic.ICollection<object>)children).Add((object)item);
			ModbusDataPointParameters modbusDataPointParameters = DataPointProperties.DataPointParameters.Get((object)item) as ModbusDataPointParameters;
			if (modbusDataPointParameters != null)
			{
				// The new item is already among the children, so it is excluded here. Of the
				// remaining coils and discrete inputs, ordered by register, the last one has the
				// highest register.
				Document.Item item2 = children.OrderBy((object xx) => ModbusDataPointParameters.RegisterProperty.Get(DataPointProperties.DataPointParameters.Get(xx))).Where(delegate (object xx)
				{
					if (xx.Equals(item))
					{
						return false;
					}
					ModbusVariableType function = ModbusDataPointParameters.ModbusFunctionProperty.Get(DataPointProperties.DataPointParameters.Get(xx));
					return function == ModbusVariableType.Coil || function == ModbusVariableType.DiscreteInput;
				}).LastOrDefault() as Document.Item;
				if (item2 != null)
				{
					// With existing registers 4 and 9 the new coil gets 10. If there is no such
					// sibling, the register keeps the value it was created with. The sum is
					// computed as int and cast back to ushort, so 65535 becomes 0.
					ModbusDataPointParameters.RegisterProperty.Set(modbusDataPointParameters, (ushort)(ModbusDataPointParameters.RegisterProperty.Get(DataPointProperties.DataPointParameters.Get((object)item2)) + 1));
				}
				// The function is set after the register search, so it does not change which
				// siblings count as coils.
				ModbusDataPointParameters.ModbusFunctionProperty.Set(modbusDataPointParameters, ModbusVariableType.Coil);
			}
		}

		private async void OnAddVariable(object x)
		{
			ModbusServerEditor modbusServerEditor = ParentInfo.Parent as ModbusServerEditor;
			if (modbusServerEditor != null)
			{
				Document.Item rootNode = modbusServerEditor.RootNode;
				// The nearest ancestor of type controller, passed on to the shared add-variable
				// routine together with the root node.
				Document.Item controllerNode = rootNode.ParentsFirstOrDefault("controller");
				// Accepts only library variables whose type, after unwrapping every DerivedType
				// level down to its base, equals the elementary Bool. A type derived from a type
				// that is itself derived from BOOL passes, and any non-variable element is
				// rejected.
				Func<IDialogItemWrapper, bool> wrappedItemCheck = delegate (IDialogItemWrapper obj)
				{
					IDialogItemWrapperWithLibraryElement wrapper = obj as IDialogItemWrapperWithLibraryElement;
					if (wrapper == null)
					{
						return false;
					}
					SharkPLC.Compiler.STLib.Variable variable = wrapper.Element as SharkPLC.Compiler.STLib.Variable;
					if (variable == null)
					{
						return false;
					}
					SharkPLC.Compiler.STLib.Type type = variable.Type;
					while (type is SharkPLC.Compiler.STLib.DerivedType)
					{
						type = ((SharkPLC.Compiler.STLib.DerivedType)type).BaseType;
					}
					return ((object)SharkPLC.Compiler.STLib.ElementaryType.Bool).Equals(type);
				};
				// Because the method is async void, exceptions from this await are not returned to
				// the command that invoked it.
				await ModbusServerEditor.AddVariableImplementation(rootNode, controllerNode, true, wrappedItemCheck, ModbusVariableType.Coil, null);
			}
		}

		private void OnSort(object x)
		{
			// A parameter that is not a SortBase reaches the helper as null.
			RALROVO.ApplicationModel.View.Sorting.Helper.SetSort(UserSort, x as SortBase);
		}

		private void OnSortMultiselect(object x)
		{
			RALROVO.ApplicationModel.View.Sorting.Helper.SetSortMultiselect(UserSort, x as SortBase);
		}

		/// <summary>
		/// Repeated calls do nothing more, because each resource is nulled after release. The
		/// lookup is detached from the parent before the field is cleared, since RemoveChild needs
		/// the instance.
		/// </summary>
		public void Dispose()
		{
			Lookup.LookupBase lookupBase = m_Lookup;
			if (lookupBase != null)
			{
				ParentInfo.Lookup().RemoveChild(lookupBase);
			}
			m_Lookup = null;
			if (m_LookupSubscription != null)
			{
				m_LookupSubscription.Dispose();
				m_LookupSubscription = null;
			}
			if (m_DataGridSession != null)
			{
				m_DataGridSession.Dispose();
				m_DataGridSession = null;
			}
		}

		private void OnFilterPropertyChanged(object xx, PropertyChangedEventArgs yy)
		{
			// The refresh is handed to DelayedAction under a filter-specific key and delay value
			// instead of running inside the property-change notification.
			global::RALROVO.Core.Extensions.DelayedAction.Add("ModbusServerEditor_CoilsView_Filter", 100, delegate
			{
				IssueViewCollRefresh();
			});
		}

		private void OnSortPropertyChanged(object xx, PropertyChangedEventArgs yy)
		{
			// Uses a sort-specific key, separate from the filter key, and the same delay value as
			// the filter handler.
			global::RALROVO.Core.Extensions.DelayedAction.Add("ModbusServerEditor_CoilsView_Sort", 100, delegate
			{
				IssueViewCollRefresh();
			});
		}
	}
}
