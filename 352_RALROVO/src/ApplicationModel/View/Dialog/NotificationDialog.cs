/*
 * Dialog logic that only shows a notification, an alert and a hint. It reports a null result as
 * available from construction, so it can be closed immediately. The non-generic class fixes all
 * three to strings.
 */
using System;
using RALROVO.Controls.Wpf;

namespace RALROVO.ApplicationModel.View.Dialog
{
	public class NotificationDialog: NotificationDialog<string, string, string>
	{
		public NotificationDialog(string notification, string alert, string hint)
			:base(notification, alert, hint)
		{
			
		}
	}


	public class NotificationDialog<TNotification, TAlert, THint> : DialogLogicBase<Object>
	{
		private TNotification m_Notification;
		public TNotification Notification
		{
			get { return m_Notification; }
			set { this.DoPropertyChange( ref m_Notification, () => Notification, value ); }
		}

		private TAlert m_Alert;
		public TAlert Alert
		{
			get { return m_Alert; }
			set { this.DoPropertyChange( ref m_Alert, () => Alert, value ); }
		}

		private THint m_Hint;
		public THint Hint
		{
			get { return m_Hint; }
			set { this.DoPropertyChange( ref m_Hint, () => Hint, value ); }
		}

		public NotificationDialog( TNotification notification, TAlert alert, THint hint)
		{
			Notification = notification;
			Alert = alert;
			Hint = hint;
			
			Result = null;
			// HasResult is set after Result, so HasResultChanged listeners already see the null
			// result.
			HasResult = true;
		}
	}
}
