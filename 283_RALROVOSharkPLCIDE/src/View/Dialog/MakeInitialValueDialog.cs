/*
 * Holds the state behind a dialog that picks a target PLC and a flag for making default initial
 * values, and republishes the result whenever either of them changes. The constructor uses the
 * supplied selector, or the factory's controller selector when none is given. If nothing is
 * selected it preselects the first filtered item, then subscribes to selection changes and
 * computes the first result. UpdateResult clears HasResult before anything else, so a missing
 * selection leaves no result and only sets the error message. Disposal releases the subscription
 * and, when it is disposable, the selector.
 */
using System;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.ApplicationModel;
using RALROVO.SharkPLC.IDE.Views;
using RALROVO.SharkPLC.IDE.Views.SolutionModel;
using RALROVO.ApplicationModel.View;

namespace RALROVO.SharkPLC.IDE.View.Dialog
{
	public class MakeInitialValueDialogResult
	{
		public Item				SelectedPlc { get; set; }
		public bool				MakeInitDefaultValue { get; set; }
	}

	public class MakeInitialValueDialog : DialogLogicBase<MakeInitialValueDialogResult>
	{
		private IDisposable						m_Subscription;
		private ISelectorView<ItemView>			m_PlcSelector;
		private bool							m_MakeInitDefaultValue;
		private string							m_ErrorMessage;

		public ISelectorView<ItemView>			PlcSelector
		{
			get { return m_PlcSelector; }
			private set { m_PlcSelector = value; }
		}

		public	bool MakeInitDefaultValue
		{
			get { return m_MakeInitDefaultValue; }
			set
			{
				DoPropertyChange(ref m_MakeInitDefaultValue, "MakeInitDefaultValue", value);
				// The result object captures the flag by value, so it has to be rebuilt after
				// every change.
				UpdateResult();
			}
		}

		public string ErrorMessage
		{
			get { return m_ErrorMessage; }
			set
			{
				DoPropertyChange(ref m_ErrorMessage, "ErrorMessage", value);
				// Makes WPF query the CanExecute of its commands again, so buttons that depend on
				// the error state refresh.
				System.Windows.Input.CommandManager.InvalidateRequerySuggested();
			}
		}

		public MakeInitialValueDialog(SelectorView<Item> controllerSelector = null)
		{
			PlcSelector = ( (ISelectorView<Item>)controllerSelector ?? SelectorViewFactory.ControllerSelector ).ToViewSelector().Value;
			if (PlcSelector.SelectedItem == null)
			{
				var firstItem = PlcSelector.FilteredItems.FirstOrDefault();

				if (firstItem != null)
					PlcSelector.SelectedItem = firstItem;
			}

			m_Subscription = CompoundDisposable.Create
			(
				PlcSelector.AddPropertyChangedHandler(selector => UpdateResult(), "SelectedItem")
			);

			UpdateResult();
		}

		private void UpdateResult()
		{
			HasResult = false;

			if (PlcSelector.SelectedItem == null)
			{
				ErrorMessage = GT._("Target PLC is not selected.");
				return;
			}

			// The selected item must be an ItemView, and the PLC is the Element of the item it
			// wraps.
			var Plc = ((ItemView)PlcSelector.SelectedItem).WrappedItem.Element;

			Result = 
				new MakeInitialValueDialogResult
				{
					SelectedPlc = Plc,
					MakeInitDefaultValue = m_MakeInitDefaultValue
				};

			// The error is cleared before HasResult turns true, so a listener of HasResult never
			// sees a stale message.
			ErrorMessage = null;
			HasResult = true;
		}

		protected override void	OnDisposing()
		{
			if (m_Subscription != null)
				m_Subscription.Dispose();

			if ( m_PlcSelector is IDisposable ) 
				( m_PlcSelector as IDisposable ).Dispose();

			base.OnDisposing();
		}
	}
}
