/*
 * View for a send reaction. Each change to the wrapped model rebuilds Details as three display
 * strings: preferred channel Id, delay and a recipient summary. It also copies To and Delay and
 * sets HasRecipients. Recipient names come from the domain server configuration when the document
 * has one, otherwise from the raw recipient values.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

using RALROVO.AlarmServer.DataModel.Data;
using RALROVO.AlarmServer.Messaging.DataModel.Resources;

namespace RALROVO.AlarmServer.Messaging.DataModel
{
	public class SendReactionView : ViewBase
	{
		#region To
		string m_To;
		public string To
		{
			get
			{
				return this.m_To;
			}
			set
			{
				m_To = value;
				RaisePropertyChanged("To");
			}
		}
		#endregion

		#region Details
		ObservableCollection<object> m_Details;
		public ObservableCollection<object> Details
		{
			get
			{
				return this.m_Details;
			}
			private set
			{
				m_Details = value;
				RaisePropertyChanged("Details");
			}
		}
		#endregion

		#region Delay
		TimeSpan m_Delay;
		public TimeSpan Delay
		{
			get
			{
				return this.m_Delay;
			}
			set
			{
				m_Delay = value;
				RaisePropertyChanged("Delay");
			}
		}
		#endregion

		#region HasRecipients
		bool m_HasRecipients;
		public bool HasRecipients
		{
			get
			{
				return this.m_HasRecipients;
			}
			set
			{
				m_HasRecipients = value;
				RaisePropertyChanged("HasRecipients");
			}
		}
		#endregion




		public SendReactionView(SendReactionModel model)
			: base(model)
		{
		}
		protected override void OnWrappedItemPropertyChanged(string propertyName)
		{
			base.OnWrappedItemPropertyChanged(propertyName);

			var model = (SendReactionModel)WrappedItem;
			// The collection is created once and then cleared and refilled, so bindings keep the
			// same instance.
			var details = Details;

			if (details == null)
			{
				details = new ObservableCollection<object>();
				Details = details;
			}
			details.Clear();
			// Shows an empty string when no preferred channel is set.
			details.Add(String.Format("{0}", model.PreferredChannel != null ? model.PreferredChannel.Id : String.Empty));
			details.Add(String.Format("{0}", model.Delay));

			// True when To is not the empty string or at least one GOU recipient exists.
			HasRecipients = model.To != String.Empty || model.GOURecipient.Count > 0;
			string recipients = String.Empty;
			if (Document != null && Document.DomainServerConfiguration != null)
			{
				try
				{
					// Each GOU recipient is looked up, and unknown ones are skipped. For example
					// To "ops" with entities A and B gives "ops, A, B, ", trailing separator
					// included.
					foreach (AuthenticationEntity entity in model.GOURecipient.Select(i=> Document.DomainServerConfiguration.GetEntity(i)))
					{
                        if(entity != null)
						recipients += string.Format("{0}, ", entity.Name);
					}
					if (model.To != String.Empty)
					{
						recipients = String.Format("{0}, {1}", model.To, recipients);
					}
				}
				catch (Exception e)
				{
				}
			}
			else
			{
				// Without a domain configuration, recipients are listed by ToString of their
				// stored values.
				if (HasRecipients)
				{
					foreach (var i in model.GOURecipient)
						recipients += i.ToString() + ", ";
					if (model.To != String.Empty)
					{
						recipients = String.Format("{0}, {1}", model.To, recipients);
					}
				}
				else
				{
					// The placeholder only appears in this branch; with a configuration and no
					// recipients the entry stays empty.
					recipients = ControlResources.NoRecipients;
				}
			}			
			// Third Details entry, after channel and delay.
			details.Add(recipients);

			To = model.To;
			this.Delay = model.Delay;

			Type = ControlResources.Send;
		}
	}
}
