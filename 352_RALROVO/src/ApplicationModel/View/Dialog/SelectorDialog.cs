/*
 * Wraps a selector view as a dialog logic whose result follows the selector's selected item.
 * Selector change notifications recompute Result and HasResult. Disposal drops the subscription
 * and clears the selection. The constructor is internal, so the factory creates instances.
 */
using System;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Lookup;

namespace RALROVO.ApplicationModel.View.Dialog
{
	public static class SelectorDialogFactory
	{
		/// <summary>
		/// Creates a new <see cref="SelectorDialog{T}"/>.
		/// </summary>
		public static SelectorDialog<T> Create<T>(ISelectorView<T> selector)
			where T : class
		{
			return new SelectorDialog<T>( selector );
		}

	}

	public class SelectorDialog<T> : DialogLogicBase<T>
		where T : class
	{
		private String m_ErrorMessage;
		private String m_Hint;

		private ISelectorView<T> m_Selector;
		private IDisposable m_Subscription;

		public ISelectorView<T> Selector
		{
			get { return m_Selector; }
		}

		public T SelectedValue
		{
			// An item that is not a T reads as null, which UpdateResult treats as no selection.
			get { return m_Selector.SelectedItem as T; }
			set { m_Selector.SelectedItem = value; }
		}

		public String ErrorMessage
		{
			get { return m_ErrorMessage; }
			set 
			{ 
				this.DoPropertyChange( ref m_ErrorMessage, () => ErrorMessage, value );
			}
		}

		public String Hint
		{
			get { return m_Hint; }
			set
			{
				this.DoPropertyChange( ref m_Hint, () => Hint, value );
			}
		}

		protected void UpdateResult()
		{
			// Result is set before HasResult turns true, so a HasResultChanged listener reading
			// Result on true gets the current selection.
			if(SelectedValue != null)
			{
				Result = SelectedValue;
				HasResult = true;
			}
			else
			{
				HasResult = false;
				Result = null;
			}

		}

		internal SelectorDialog( ISelectorView<T> selector )
		{
			m_Selector = selector;
			m_Subscription = new CompoundDisposable<IDisposable>(
				m_Selector.AddPropertyChangedHandler(
					v =>
					{
						UpdateResult();
					},
					String.Empty ) );
			UpdateResult();
		}

		protected override void OnDisposed()
		{
			// The subscription goes first, so clearing the selection next does not run
			// UpdateResult again.
			m_Subscription.Dispose();
			SelectedValue = null;
		}
	}
}
