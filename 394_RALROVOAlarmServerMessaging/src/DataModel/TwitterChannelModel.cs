/*
 * Twitter channel carrying a User and a Password. Both are undoable, shown in the authentication
 * group and checked by NotEmptyStringValidation. They are stored as the "nm" and "pswd" attributes
 * after the base channel data, and reading mirrors that order.
 */
using System;

using RALROVO.DataModel.PropertyGridViews;
using RALROVO.DataModel.UndoRedo;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.AlarmServer.Messaging.DataModel.Resources;
using RALROVO.DataModel.Validation;


namespace RALROVO.AlarmServer.Messaging.DataModel
{
	[Undoable]
	[SerializationGuid("2D916CD5-F1F3-4835-9C2A-C7A819A0BA3C")]
	[SinglePropertyView("User")]
	[SinglePropertyView("Password")]
	public class TwitterChannelModel : ChannelBaseModel
	{
		#region User
		/// <summary>
		/// Starts as an empty string, not null, so validation and serialization always see a
		/// string.
		/// </summary>
		string m_User = string.Empty;
		[UndoableProperty]
		[PropertyViewInfo("ToolTip", "TwitterUserTooltip", Resources = typeof(PropertyControls))]
		[PropertyViewInfo("Name", "TwitterUser", Resources = typeof(PropertyControls))]
		[PropertyViewInfo("Group", "GroupAuthentication", Resources = typeof(PropertyControls))]
		[PropertyValidation(typeof(NotEmptyStringValidation))]
		public string User
		{
			get
			{
				return this.m_User;
			}
			set
			{
				// Going through DoPropertyChange lets the change notify and take part in undo,
				// given the UndoableProperty mark.
				DoPropertyChange(ref m_User, "User", value);
			}
		}
		#endregion

		#region Password
		/// <summary>
		/// Also starts empty, like User.
		/// </summary>
		string m_Password = string.Empty;
		[UndoableProperty]
		[PropertyViewInfo("ToolTip", "TwitterPasswordTooltip", Resources = typeof(PropertyControls))]
		[PropertyViewInfo("Name", "TwitterPassword", Resources = typeof(PropertyControls))]
		[PropertyViewInfo("Group", "GroupAuthentication", Resources = typeof(PropertyControls))]
		[PropertyValidation(typeof(NotEmptyStringValidation))]
		public string Password
		{
			get
			{
				return this.m_Password;
			}
			set
			{
				DoPropertyChange(ref m_Password, "Password", value);
			}
		}
		#endregion

		public TwitterChannelModel()
		{
		}

		protected override void ReadFromCore(IReader reader)
		{
			// Base data is read first to mirror WriteToCore's order.
			base.ReadFromCore(reader);
			// A missing attribute yields an empty string.
			this.User = reader.ReadValueAsAttribute<string>("todo", "nm", String.Empty);
			this.Password = reader.ReadValueAsAttribute<string>("todo", "pswd", String.Empty);
		}
		protected override void WriteToCore(IWriter writer)
		{
			// The base channel data comes first; ReadFromCore expects that order.
			base.WriteToCore(writer);
			writer.WriteValueAsAttribute<string>("todo", "nm", User);
			writer.WriteValueAsAttribute<string>("todo", "pswd", Password);
		}


	}
}
