/*
 * Describes an LCD menu gadget for an alarm point: two variable references as URIs, a caption and
 * a format string, three status texts and two action names. All of these are stored as elements in
 * the lcd namespace. The constructor and ReadFrom share the same fallback strings, so a fresh
 * instance and one read from a file lacking those elements hold identical values. ReadFrom lets
 * the base read the sub-items first, while WriteTo writes this gadget's own elements first and
 * calls the base last.
 */
using RALROVO.Core.Persistence.Serialization;
using System;

namespace RALROVO.SharkPLC.IDE.HmiData.MenuModel.Gadgets
{
	public class AlarmPointStatus : LcdMenuGadget
	{
		#region [Persistency]

		private const string XML_SCHEMA_namespace = "http://dev.vendor.example/xml/lcd";
		public const string XML_ELEMENT_alarmPointStatus = "alarmPointStatus";
		public const string XML_ELEMENT_alarmStatusVariable = "alarmStatusVariable";
		public const string XML_ELEMENT_alarmPointStateVariable = "alarmPointStateVariable";
		private const string XML_ELEMENT_activeAlarmText = "activeAlarmText";
		private const string XML_ELEMENT_alarmAcknowledgedText = "alarmAcknowledgedText";
		private const string XML_ELEMENT_alarmMemoryText = "alarmMemoryText";
		private const string XML_ELEMENT_actionAlarmAcknowledge = "actionAlarmAcknowledge";
		private const string XML_ELEMENT_actionAlarmMemoryReset = "actionAlarmMemoryReset";

		#endregion [Persistency]

		#region [Properties]

		/// <summary>
		/// Both references are read with a null fallback, so they stay null when their element is
		/// absent, and WriteTo omits them while null.
		/// </summary>
		public Uri AlarmStatusVariableReference { get; set; }
		public Uri AlarmPointStateVariableReference { get; set; }
		public string Text { get; set; }
		public string StringFormat { get; set; }
		public string ActiveAlarmText { get; set; }
		public string AlarmAcknowledgedText { get; set; }
		public string AlarmMemoryText { get; set; }
		public string ActionAlarmAcknowledge { get; set; }
		public string ActionAlarmMemoryReset { get; set; }
		#endregion [Properties]

		/// <summary>
		/// Seeds the status texts and action names with the same values ReadFrom falls back to.
		/// Text, StringFormat and both references stay null.
		/// </summary>
		public AlarmPointStatus()
		{
			ActiveAlarmText = "ACK";
			AlarmAcknowledgedText = "QUIT";
			AlarmMemoryText = "MEM";
			ActionAlarmAcknowledge = "ACK";
			ActionAlarmMemoryReset = "RST";
		}

		public override string DefaultName
		{
			get
			{
				return XML_ELEMENT_alarmPointStatus;
			}
		}

		public override void ReadFrom(IReader reader)
		{
			base.ReadFrom(reader);

			// XML_ELEMENT_text and XML_ELEMENT_stringFormat are protected names inherited from
			// LcdMenuGadget. A missing element leaves the property null.
			Text = reader.ReadValueAsElement<string>(XML_SCHEMA_namespace, XML_ELEMENT_text, null);
			StringFormat = reader.ReadValueAsElement<string>(XML_SCHEMA_namespace, XML_ELEMENT_stringFormat, null);
			ActiveAlarmText = reader.ReadValueAsElement<string>(XML_SCHEMA_namespace, XML_ELEMENT_activeAlarmText, "ACK");
			AlarmAcknowledgedText = reader.ReadValueAsElement<string>(XML_SCHEMA_namespace, XML_ELEMENT_alarmAcknowledgedText, "QUIT");
			AlarmMemoryText = reader.ReadValueAsElement<string>(XML_SCHEMA_namespace, XML_ELEMENT_alarmMemoryText, "MEM");
			ActionAlarmAcknowledge = reader.ReadValueAsElement<string>(XML_SCHEMA_namespace, XML_ELEMENT_actionAlarmAcknowledge, "ACK");
			ActionAlarmMemoryReset = reader.ReadValueAsElement<string>(XML_SCHEMA_namespace, XML_ELEMENT_actionAlarmMemoryReset, "RST");
			AlarmStatusVariableReference = reader.ReadValueAsElement<Uri>(XML_SCHEMA_namespace, XML_ELEMENT_alarmStatusVariable, null);
			AlarmPointStateVariableReference = reader.ReadValueAsElement<Uri>(XML_SCHEMA_namespace, XML_ELEMENT_alarmPointStateVariable, null);
		}

		public override void WriteTo(IWriter writer)
		{
			// Each property is written only when it is not null, so a null status text comes back
			// as its default. For example, ActiveAlarmText set to null writes no activeAlarmText
			// element, and the next ReadFrom sets it back to ACK.
			if (this.Text != null)
			{
				writer.WriteValueAsElement<string>(XML_SCHEMA_namespace, XML_ELEMENT_text, this.Text);
			}

			if (this.StringFormat != null)
			{
				writer.WriteValueAsElement<string>(XML_SCHEMA_namespace, XML_ELEMENT_stringFormat, this.StringFormat);
			}

			if (this.ActiveAlarmText != null)
			{
				writer.WriteValueAsElement<string>(XML_SCHEMA_namespace, XML_ELEMENT_activeAlarmText, this.ActiveAlarmText);
			}

			if (this.AlarmAcknowledgedText != null)
			{
				writer.WriteValueAsElement<string>(XML_SCHEMA_namespace, XML_ELEMENT_alarmAcknowledgedText, this.AlarmAcknowledgedText);
			}

			if (this.AlarmMemoryText != null)
			{
				writer.WriteValueAsElement<string>(XML_SCHEMA_namespace, XML_ELEMENT_alarmMemoryText, this.AlarmMemoryText);
			}

			if (this.ActionAlarmAcknowledge != null)
			{
				writer.WriteValueAsElement<string>(XML_SCHEMA_namespace, XML_ELEMENT_actionAlarmAcknowledge, this.ActionAlarmAcknowledge);
			}

			if (this.ActionAlarmMemoryReset != null)
			{
				writer.WriteValueAsElement<string>(XML_SCHEMA_namespace, XML_ELEMENT_actionAlarmMemoryReset, this.ActionAlarmMemoryReset);
			}

			if (this.AlarmStatusVariableReference != null)
			{
				writer.WriteValueAsElement<Uri>(XML_SCHEMA_namespace, XML_ELEMENT_alarmStatusVariable, this.AlarmStatusVariableReference);
			}

			if (this.AlarmPointStateVariableReference != null)
			{
				writer.WriteValueAsElement<Uri>(XML_SCHEMA_namespace, XML_ELEMENT_alarmPointStateVariable, this.AlarmPointStateVariableReference);
			}

			// Sub-items are written after this gadget's own elements, whereas ReadFrom reads them
			// before.
			base.WriteTo(writer);
		}
	}
}
