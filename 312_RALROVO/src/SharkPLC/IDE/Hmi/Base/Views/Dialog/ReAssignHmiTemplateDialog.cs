/*
 * Lets the user pick a new target for an HMI template: a function block, program, controller,
 * terminal or user dataset, chosen by the template type. The constructor takes one selector from
 * the factory for that type and seeds it from the remembered name or the previous value. It then
 * wires the selector's change notifications to UpdateResult and to the matching name property.
 * UpdateResult checks the selection, sets Result, HasResult and ErrorMessage, and stores the
 * chosen name in a static field so the next dialog of the same kind starts with it. Only the
 * constructor's selector is non-null, so properties of the other kinds return null and their
 * setters do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Bindable.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Views.CodeModel;
using RALROVO.SharkPLC.IDE.Views.SolutionModel;
using RALROVO.SharkPLC.IDE.Views.Utility;
using Microsoft.Practices.Composite.Presentation.Events;

namespace RALROVO.SharkPLC.IDE.Hmi.Base.Views.Dialog
{
	public class ReAssignHmiTemplateDialog: DialogLogicBase<object>
	{
		/// <summary>
		/// Runs on the UI thread whenever a solution is loaded and clears every remembered name, so
		/// names kept from the previous solution are not used to preselect items in the new one.
		/// </summary>
		[EventSubscription] private static readonly IDisposable m_SolutionLoaded = SolutionEvents.SolutionLoadedEvent.Subscribe(item =>
		{
			s_LastFunctionBlock=null;
			s_LastProgram=null;
			s_LastController=null;
			s_LastTerminal=null;
			s_LastDataset=null;
		},ThreadOption.UIThread);

		/// <summary>
		/// Last valid name chosen per kind, shared by all dialog instances. UpdateResult writes it,
		/// and sets it to null when the selection is invalid; the constructor passes it to the
		/// selector as the initial text.
		/// </summary>
		protected static string s_LastFunctionBlock;
		protected static string s_LastProgram;
		protected static string s_LastController;
		protected static string s_LastTerminal;
		protected static string s_LastDataset;

		protected ISelectorView<LibraryElementView> m_FunctionBlockSelector;
		protected ISelectorView<LibraryElementView> m_ProgramSelector;
		protected ISelectorView<ItemView> m_ControllerSelector;
		protected ISelectorView<ItemView> m_TerminalSelector;
		protected ISelectorView<ItemView> m_DatasetSelector;
		protected string m_FunctionBlockErrorMessage;
		protected string m_ProgramErrorMessage;
		protected string m_ErrorMessage;
		protected string m_TerminalErrorMessage;
		protected string m_DatasetErrorMessage;
		protected string m_HintMessage;

		/// <summary>
		/// Reference that is currently assigned; used to preselect the matching item and to reject
		/// choosing that same item again.
		/// </summary>
		private IDeferredReference m_PreviousValue;
		private HmiTemplateType m_TemplateType;
		/// <summary>
		/// Holds the selector handlers created in the constructor; disposed in OnDisposing to
		/// detach them.
		/// </summary>
		private IDisposable m_Subscription;
		/// <summary>
		/// Guard that makes UpdateResult return at once if it is called again while it is still
		/// running.
		/// </summary>
		protected volatile bool m_SkipUpdateResult;

		public int HmiTemplateTypeId => (int)m_TemplateType;

		/// <summary>
		/// Forwards to the selector. The setter ignores calls after disposal, calls when this
		/// dialog has no such selector, and unchanged values, so PropertyChanged is raised only on
		/// a real change.
		/// </summary>
		public LibraryElementView SelectedFunctionBlock
		{
			get => m_FunctionBlockSelector?.SelectedItem as LibraryElementView;
			set
			{
				if(IsDisposed || m_FunctionBlockSelector==null || m_FunctionBlockSelector.SelectedItem==value)
					return;
				m_FunctionBlockSelector.SelectedItem=value;
				RaisePropertyChanged(nameof(SelectedFunctionBlock));
			}
		}

		/// <summary>
		/// Selector text. The constructor also forwards the selector's own Text changes as this
		/// property's change, so edits made inside the selector reach bindings.
		/// </summary>
		public string FunctionBlockName
		{
			get => m_FunctionBlockSelector?.Text;
			set
			{
				if(IsDisposed || m_FunctionBlockSelector==null || m_FunctionBlockSelector.Text==value)
					return;
				m_FunctionBlockSelector.Text=value;
				RaisePropertyChanged(nameof(FunctionBlockName));
			}
		}

		public IEnumerable<LibraryElementView> FilteredFunctionBlocks =>
			m_FunctionBlockSelector?.FilteredItems;

		public LibraryElementView SelectedProgram
		{
			get => m_ProgramSelector?.SelectedItem as LibraryElementView;
			set
			{
				if(IsDisposed || m_ProgramSelector==null || m_ProgramSelector.SelectedItem==value)
					return;
				m_ProgramSelector.SelectedItem=value;
				RaisePropertyChanged(nameof(SelectedProgram));
			}
		}

		public string ProgramName
		{
			get => m_ProgramSelector?.Text;
			set
			{
				if(IsDisposed || m_ProgramSelector==null || m_ProgramSelector.Text==value)
					return;
				m_ProgramSelector.Text=value;
				RaisePropertyChanged(nameof(ProgramName));
			}
		}

		public IEnumerable<LibraryElementView> FilteredPrograms =>
			m_ProgramSelector?.FilteredItems;

		public ItemView SelectedController
		{
			get => m_ControllerSelector?.SelectedItem as ItemView;
			set
			{
				if(IsDisposed || m_ControllerSelector==null || m_ControllerSelector.SelectedItem==value)
					return;
				m_ControllerSelector.SelectedItem=value;
				RaisePropertyChanged(nameof(SelectedController));
			}
		}

		public string ControllerName
		{
			get => m_ControllerSelector?.Text;
			set
			{
				if(IsDisposed || m_ControllerSelector==null || m_ControllerSelector.Text==value)
					return;
				m_ControllerSelector.Text=value;
				RaisePropertyChanged(nameof(ControllerName));
			}
		}

		public IEnumerable<ItemView> FilteredControllers => m_ControllerSelector?.FilteredItems;

		public ItemView SelectedTerminal
		{
			get => m_TerminalSelector?.SelectedItem as ItemView;
			set
			{
				if(IsDisposed || m_TerminalSelector==null || m_TerminalSelector.SelectedItem==value)
					return;
				m_TerminalSelector.SelectedItem=value;
				RaisePropertyChanged(nameof(SelectedTerminal));
			}
		}

		public string TerminalName
		{
			get => m_TerminalSelector?.Text;
			set
			{
				if(IsDisposed || m_TerminalSelector==null || m_TerminalSelector.Text==value)
					return;
				m_TerminalSelector.Text=value;
				RaisePropertyChanged(nameof(TerminalName));
			}
		}

		public IEnumerable<ItemView> FilteredTerminals => m_TerminalSelector?.FilteredItems;

		public ItemView SelectedDataset
		{
			get => m_DatasetSelector?.SelectedItem as ItemView;
			set
			{
				if(IsDisposed || m_DatasetSelector==null || m_DatasetSelector.SelectedItem==value)
					return;
				m_DatasetSelector.SelectedItem=value;
				RaisePropertyChanged(nameof(SelectedDataset));
			}
		}

		public string DatasetName
		{
			get => m_DatasetSelector?.Text;
			set
			{
				if(IsDisposed || m_DatasetSelector==null || m_DatasetSelector.Text==value)
					return;
				m_DatasetSelector.Text=value;
				RaisePropertyChanged(nameof(DatasetName));
			}
		}

		public IEnumerable<ItemView> FilteredDatasets => m_DatasetSelector?.FilteredItems;

		public string HintMessage
		{
			get => m_HintMessage;
			set => DoPropertyChange(ref m_HintMessage, nameof(HintMessage), value);
		}

		public string ErrorMessage
		{
			get => m_ErrorMessage;
			set => DoPropertyChange(ref m_ErrorMessage, nameof(ErrorMessage), value);
		}

		/// <summary>
		/// Exactly one case runs; an unlisted template type leaves every selector and
		/// m_Subscription null.
		/// </summary>
		public ReAssignHmiTemplateDialog(HmiTemplateType templateType,IDeferredReference previousValue)
		{
			m_PreviousValue=previousValue;
			m_TemplateType=templateType;
			switch(templateType)
			{
			case HmiTemplateType.FunctionBlock:
				m_FunctionBlockSelector=SelectorViewFactoryHmi.FunctionBlockViewSelector.Value;
				// Seeds text and selection before any handler is attached, so this step does not
				// trigger UpdateResult.
				InitSelectorValue<LibraryElementView,LibraryElementReference>(m_FunctionBlockSelector,previousValue,s_LastFunctionBlock);
				// SelectedItem changes recompute the result; Text changes are republished under
				// the dialog's property name. Function blocks and programs get no filter updater.
				m_Subscription=CompoundDisposable.Create(
					m_FunctionBlockSelector.AddPropertyChangedHandler(v => UpdateResult(),nameof(ISelector<object>.SelectedItem)),
					m_FunctionBlockSelector.AddPropertyChangedHandler(v => RaisePropertyChanged(nameof(FunctionBlockName)),nameof(ISelectorView<object>.Text))
				);
				break;
			case HmiTemplateType.Program:
				m_ProgramSelector=SelectorViewFactoryHmi.ProgramViewSelector.Value;
				InitSelectorValue<LibraryElementView,LibraryElementReference>(m_ProgramSelector,previousValue,s_LastProgram);
				m_Subscription=CompoundDisposable.Create(
					m_ProgramSelector.AddPropertyChangedHandler(v => UpdateResult(),nameof(ISelector<object>.SelectedItem)),
					m_ProgramSelector.AddPropertyChangedHandler(v => RaisePropertyChanged(nameof(ProgramName)),nameof(ISelectorView<object>.Text))
				);
				break;
			case HmiTemplateType.PLC:
				m_ControllerSelector=SelectorViewFactoryHmi.ControllerViewSelector.Value;
				InitSelectorValue<ItemView,ItemReference>(m_ControllerSelector,previousValue,s_LastController);
				// Controllers, terminals and datasets also select the first item whose name
				// matches the typed filter text.
				m_Subscription=CompoundDisposable.Create(
					InstallFilterChangeSelectionUpdater(m_ControllerSelector),
					m_ControllerSelector.AddPropertyChangedHandler(v => UpdateResult(),nameof(ISelector<object>.SelectedItem)),
					m_ControllerSelector.AddPropertyChangedHandler(v => RaisePropertyChanged(nameof(ControllerName)),nameof(ISelectorView<object>.Text))
				);
				break;
			case HmiTemplateType.Terminal:
				m_TerminalSelector=SelectorViewFactoryHmi.TerminalViewSelector.Value;
				InitSelectorValue<ItemView,ItemReference>(m_TerminalSelector,previousValue,s_LastTerminal);
				m_Subscription=CompoundDisposable.Create(
					InstallFilterChangeSelectionUpdater(m_TerminalSelector),
					m_TerminalSelector.AddPropertyChangedHandler(v => UpdateResult(),nameof(ISelector<object>.SelectedItem)),
					m_TerminalSelector.AddPropertyChangedHandler(v => RaisePropertyChanged(nameof(TerminalName)),nameof(ISelectorView<object>.Text))
				);
				break;
			case HmiTemplateType.UserDataset:
				m_DatasetSelector=SelectorViewFactoryHmi.UserDatasetViewSelector.Value;
				InitSelectorValue<ItemView,ItemReference>(m_DatasetSelector,previousValue,s_LastDataset);
				m_Subscription=CompoundDisposable.Create(
					InstallFilterChangeSelectionUpdater(m_DatasetSelector),
					// ReSharper disable once UnusedParameter.Local
					m_DatasetSelector.AddPropertyChangedHandler(_ => UpdateResult(),nameof(ISelector<object>.SelectedItem)),
					// ReSharper disable once UnusedParameter.Local
					m_DatasetSelector.AddPropertyChangedHandler(_ => RaisePropertyChanged(nameof(DatasetName)),nameof(ISelectorView<object>.Text))
				);
				break;
			}
			// Computes the first result and error for the seeded selection, because that selection
			// was made before the handlers existed.
			UpdateResult();
		}


		/// <summary>
		/// Returns the handler registration so the caller can dispose it. Only Reset notifications
		/// are handled, and lastText lives in the closure, one copy per selector.
		/// </summary>
		private IDisposable InstallFilterChangeSelectionUpdater<TView>(ISelectorView<TView> selector)
		{
			var lastText=selector.FilterText;
			// Throws InvalidCastException if FilteredItems does not implement
			// INotifyCollectionChanged.
			return ((System.Collections.Specialized.INotifyCollectionChanged)selector.FilteredItems).AddCollectionChangedHandler((col,args) =>
			{
				if(args.Action==System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
				{
					var text=selector.FilterText;
					// A Reset with an unchanged filter text leaves the current selection alone.
					if(string.Equals(text,lastText))
						return;
					lastText=text;
					// If the current selection already matches the text, it is kept, even when
					// other items share the name.
					if(selector.SelectedItem is TView selected && selector.CompareName(selected,text,true))
						return;
					foreach(var i in (IEnumerable<TView>)col)
					{
						if(selector.CompareName(i,text,true))
						{
							// Changes the selection without rewriting the text the user is typing.
							selector.SetSelectedItemWithoutTextsChange(i);
							return;
						}
					}
				}
			});
		}

		/// <summary>
		/// Clears the selection, then sets the remembered text. If that leaves nothing selected, it
		/// picks the item wrapping previousValue, else the first filtered item. For example, with
		/// no remembered name and previousValue X in the list, X is selected. An empty list leaves
		/// the selection null.
		/// </summary>
		private static void InitSelectorValue<TView,TWrapped>(ISelectorView<TView> selector,IDeferredReference previousValue,string lastText)
			where TView: ModelViewModel<TWrapped>
            where TWrapped: class,IDeferredReference
		{
			//Avoid unnecessary change in case when other controller have the same name.
			selector.SelectedItem=null;
			selector.Text=lastText;
			if(selector.SelectedItem==null)
			{
				TView i=null;
				if(previousValue!=null)
					i=selector.FilteredItems.FirstOrDefault(view => view.WrappedItem.Equals(previousValue));
				selector.SelectedItem=i ?? selector.FilteredItems.FirstOrDefault();
			}
		}


		/// <summary>
		/// Recomputes the dialog result from the single active selector.
		/// </summary>
		protected virtual void UpdateResult()
		{
			if(m_SkipUpdateResult)
				return;
			m_SkipUpdateResult=true;
			// Clears the old outcome first, so an invalid selection never leaves a stale Result
			// behind.
			Result=null;
			HasResult=false;
			ErrorMessage=null;
			switch(m_TemplateType)
			{
			case HmiTemplateType.FunctionBlock:
				{
					var value=SelectedFunctionBlock;
					// The remembered name is cleared up front, so only a valid new target is
					// remembered.
					s_LastFunctionBlock=null;
					if(value==null)
					{
						ErrorMessage=GT._("Invalid target selected for re-assignment.");
						break;
					}

					// Choosing the item that is already assigned produces an error and no result.
					if(m_PreviousValue!=null && value.WrappedItem.Equals(m_PreviousValue))
					{
						ErrorMessage=GT._("Selected item is already assigned.");
						break;
					}

					Result=value;
					HasResult=true;
					// Function blocks remember FullNameNoVersion; the other kinds remember Name.
					// The constructor later uses this value as the selector text.
					s_LastFunctionBlock=value.FullNameNoVersion;
				}
				break;
			// Program, controller, terminal and dataset follow the same three steps as the
			// function block.
			case HmiTemplateType.Program:
				{
					var value=SelectedProgram;
					s_LastProgram=null;
					if(value==null)
					{
						ErrorMessage=GT._("Invalid target selected for re-assignment.");
						break;
					}

					if(m_PreviousValue!=null && value.WrappedItem.Equals(m_PreviousValue))
					{
						ErrorMessage=GT._("Selected item is already assigned.");
						break;
					}

					Result=value;
					HasResult=true;
					s_LastProgram=value.Name;
				}
				break;
			case HmiTemplateType.PLC:
				{
					var value=SelectedController;
					s_LastController=null;
					if(value==null)
					{
						ErrorMessage=GT._("Invalid target selected for re-assignment.");
						break;
					}

					if(m_PreviousValue!=null && value.WrappedItem.Equals(m_PreviousValue))
					{
						ErrorMessage=GT._("Selected item is already assigned.");
						break;
					}

					Result=value;
					HasResult=true;
					s_LastController=value.Name;
				}
				break;
			case HmiTemplateType.Terminal:
				{
					var value=SelectedTerminal;
					s_LastTerminal=null;
					if(value==null)
					{
						ErrorMessage=GT._("Invalid target selected for re-assignment.");
						break;
					}

					if(m_PreviousValue!=null && value.WrappedItem.Equals(m_PreviousValue))
					{
						ErrorMessage=GT._("Selected item is already assigned.");
						break;
					}

					Result=value;
					HasResult=true;
					s_LastTerminal=value.Name;
				}
				break;
			case HmiTemplateType.UserDataset:
				{
					var value=SelectedDataset;
					s_LastDataset=null;
					if(value==null)
					{
						ErrorMessage=GT._("Invalid target selected for re-assignment.");
						break;
					}

					if(m_PreviousValue!=null && value.WrappedItem.Equals(m_PreviousValue))
					{
						ErrorMessage=GT._("Selected item is already assigned.");
						break;
					}

					Result=value;
					HasResult=true;
					s_LastDataset=value.Name;
				}
				break;
			}
			// Re-enables updates; only the outermost call reaches this line.
			m_SkipUpdateResult=false;
		}

		/// <summary>
		/// Calls the base first, then detaches the selector handlers. Setting the field to null
		/// makes a repeated call do nothing. The static solution-load subscription is not touched
		/// here.
		/// </summary>
		protected override void OnDisposing()
		{
			base.OnDisposing();
			if(m_Subscription!=null)
			{
				m_Subscription.Dispose();
				m_Subscription=null;
			}
		}
	}
}
