using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;

using RALROVO.AlarmServer.Shared.Configuration;
using RALROVO.AlarmServer.Shared.Definition;

using RALROVO.JalmeDor.Domain.Shared.RemoteAccess;

namespace RALROVO.AlarmServer.Messaging {
	/// <summary>The Message represents a message sent or received by MessageApplication.</summary>
	public class Message {
		private DeliveryReceipt m_DeliveryReceipt;
		private Channel m_Channel;
		private DateTime m_Timestamp;
		private string m_RecipientName;
		private string m_Recipient;
		private string m_Text;
		private IEnumerable<string> m_AlarmPointIds;
		private string m_AlarmPointIdsString;	// Used for output purposese.

		/// <summary>Specifies whether the message is sent or received.</summary>
		public DeliveryReceipt DeliveryReceipt {
			get { return m_DeliveryReceipt; }
			private set { m_DeliveryReceipt = value; }
		}

		/// <summary>Specifies which recipient channel the message is related to.</summary>
		public Channel Channel {
			get { return m_Channel; }
			private set { m_Channel = value; }
		}

		/// <summary>Specifies the timestamp when the message was sent or received.</summary>
		public DateTime Timestamp {
			get { return m_Timestamp; }
			private set { m_Timestamp = value.ToUniversalTime(); }
		}

		/// <summary>Specifies the name of the person receiving the message.</summary>
		public string RecipientName {
			get { return m_RecipientName; }
			private set { m_RecipientName = value; }
		}

		/// <summary>Specifies the email address or phone number to send the message to.</summary>
		public string Recipient {
			get { return m_Recipient; }
			private set { m_Recipient = value; }
		}

		/// <summary>Specifies the content of the message that was received or sent.</summary>
		public string Text {
			get { return m_Text; }
			private set { m_Text = value; }
		}

		/// <summary>Specifies all the ids of all alarm points included in the message.</summary>
		public IEnumerable<string> AlarmPointIds {
			get { return m_AlarmPointIds; }
			private set { m_AlarmPointIds = value; }
		}

		/// <summary>Specifies a newline separated string of the ids of all alarm points included in the message. For output purposes only.</summary>
		public string AlarmPointIdsString {
			get { return m_AlarmPointIdsString; }
			private set { m_AlarmPointIdsString = value; }
		}

		/// <summary>Creates an instance of the Message class.</summary>
		/// <param name="deliveryReceipt">Specifies whether the message has been sent or received.</param>
		/// <param name="channel">Specifies which channel the messages related to.</param>
		/// <param name="timeStamp">Specifies when the message was sent or received.</param>
		/// <param name="user">The user the messages is sent to or received from.</param>
		/// <param name="text">The body of the message that was sent or received.</param>
		/// <param name="alarmPoints">Specifies all the alarm points included in the message.</param>
		public Message(DeliveryReceipt deliveryReceipt, Channel channel, DateTime timeStamp, UserInfo user, string text, IEnumerable<AlarmPoint> alarmPoints) {
			m_DeliveryReceipt = deliveryReceipt;
			m_Channel = channel;
			// Stored as UTC so the serialized timestamp and the log file month both follow UTC,
			// whatever kind the caller passed.
			m_Timestamp = timeStamp.ToUniversalTime();
			m_RecipientName = user.Name;
			m_Recipient = string.Empty;
			// When both numbers or both addresses are filled, the second one wins because it is
			// checked last; with neither, Recipient stays empty rather than null.
			switch (m_Channel) {
				case Channel.SMS:
					if (user.TelephoneNumber1 != null && user.TelephoneNumber1.Trim() != string.Empty)
						m_Recipient = user.TelephoneNumber1;
					if (user.TelephoneNumber2 != null && user.TelephoneNumber2.Trim() != string.Empty)
						m_Recipient = user.TelephoneNumber2;
					break;
				case Channel.Email:
					if (user.Email1 != null && user.Email1.Trim() != string.Empty)
						m_Recipient = user.Email1;
					if (user.Email2 != null && user.Email2.Trim() != string.Empty)
						m_Recipient = user.Email2;
					break;
				// Skype and Twitter take the user value as is, so Recipient can be null here, and
				// Serialize then writes it as an empty field.
				case Channel.Skype:
					m_Recipient = user.Skype;
					break;
				case Channel.Twitter:
					m_Recipient = user.Twitter;
					break;
			}
			m_Text = text;
			// Deferred query over the caller's sequence, so AlarmPointIds reflects later changes
			// to that collection, while AlarmPointIdsString is fixed now.
			m_AlarmPointIds = alarmPoints.Select(x => x.Id);
			m_AlarmPointIdsString = EnumerableToString(m_AlarmPointIds);
		}

		/// <summary>Creates an instance of the Message class.</summary>
		/// <param name="deliveryReceipt">Specifies whether the message has been sent or received.</param>
		/// <param name="channel">Specifies which channel the messages related to.</param>
		/// <param name="timeStamp">Specifies when the message was sent or received.</param>
		/// <param name="recipientName">The name of the recipient of the message.</param>
		/// <param name="recipient">The address of the recipient of the message.</param>
		/// <param name="text">The body of the message that was sent or received.</param>
		/// <param name="alarmPointIds">Specifies all the ids of all the alarm points included in the message.</param>
		public Message(DeliveryReceipt deliveryReceipt, Channel channel, DateTime timeStamp, string recipientName, string recipient, string text, IEnumerable<string> alarmPointIds) {
			m_DeliveryReceipt = deliveryReceipt;
			m_Channel = channel;
			m_Timestamp = timeStamp.ToUniversalTime();
			m_RecipientName = recipientName;
			m_Recipient = recipient;
			m_Text = text;
			m_AlarmPointIds = alarmPointIds;
			m_AlarmPointIdsString = EnumerableToString(alarmPointIds);
		}

		/// <summary>
		/// Joins with "\n" and no trailing separator, e.g. ["A1","B2"] gives "A1\nB2"; null or
		/// empty input gives an empty string.
		/// </summary>
		private string EnumerableToString(System.Collections.IEnumerable values) {
			var cnt = 0;
			var groupNames = new StringBuilder();
			if (values != null) {
				foreach (string value in values) {
					if (cnt != 0)
						groupNames.Append("\n");
					groupNames.Append(value);
					cnt++;
				}
			}
			return groupNames.ToString();
		}

		/// <summary>Returns the Message instance as a string representation.</summary>
		/// <returns>Returns the Message instance as a string representation.</returns>
		public override string ToString() {
			return this.DeliveryReceipt.ToString() + " " + this.Channel.ToString() + " " + Timestamp.ToString() + " " + RecipientName + " " + Recipient + " " + Text + " " + AlarmPointIdsString;
		}

		/// <summary>Converts a Message instance to an comma separated line.</summary>
		/// <param name="message">The Message instance to convert.</param>
		/// <returns>Returns the Message instance as a comma separated line.</returns>
		public static string Serialize(Message message) {
			// Writes seven quoted fields in the order that Deserialize reads them back, so the
			// field order must stay in step with it.
			var serializedMessage = new StringBuilder();
			switch (message.DeliveryReceipt) {
				case DeliveryReceipt.Sent:
					// Sent is stored as ">" and Received as "<"; Deserialize treats anything other
					// than "<" as Sent.
					serializedMessage.Append("\">\"");
					break;
				case DeliveryReceipt.Received:
					serializedMessage.Append("\"<\"");
					break;
			}
			serializedMessage.Append(",");
			serializedMessage.Append("\"" + message.Channel.ToString() + "\"");
			serializedMessage.Append(",");
			// The invariant culture lets DateTime.Parse with the same culture read the value back
			// on any machine locale.
			serializedMessage.Append("\"" + message.Timestamp.ToUniversalTime().ToString(CultureInfo.InvariantCulture) + "\"");
			serializedMessage.Append(",");
			serializedMessage.Append("\"" + message.RecipientName.Replace("\"", "\"\"") + "\"");
			serializedMessage.Append(",");
			serializedMessage.Append("\"" + (message.Recipient ?? string.Empty).Replace("\"", "\"\"") + "\"");
			serializedMessage.Append(",");
			serializedMessage.Append("\"" + message.Text.Replace("\"", "\"\"") + "\"");	// Safe for CSV format.
			serializedMessage.Append(",");
			// The last field is one quoted CSV field that itself holds a CSV list of ids, so
			// Deserialize parses it again.
			serializedMessage.Append('"');
			var cnt = 0;
			foreach (string alarmPointId in message.AlarmPointIds ?? Enumerable.Empty<string>()) {
				if (cnt != 0)
					serializedMessage.Append(",");
				// Each id is quoted with its quotes doubled, then the whole piece is doubled again
				// so it survives the outer field. For example, id A"1 becomes "A""1" inside, then
				// ""A""""1"" in the file.
				serializedMessage.Append(("\"" + alarmPointId.Replace("\"", "\"\"") + "\"").Replace("\"", "\"\""));	// Doubly safe.
				cnt++;
			}
			serializedMessage.Append('"');
			serializedMessage.Append("\r\n");
			return serializedMessage.ToString();
		}

		/// <summary>Converts a comma separated array into a Message instance.</summary>
		/// <param name="fields">The comma separated array to convert.</param>
		/// <returns>Returns an instance of the Message class converted from the comma separated array.</returns>
		public static Message Deserialize(string[] fields) {
			// Lines with any other field count give null, and the caller has to handle that.
			if (fields.Length == 7) {
				var deliveryReceipt = DeliveryReceipt.Sent;
				if (fields[0] == "<")
					deliveryReceipt = DeliveryReceipt.Received;
				Channel channel = (Channel)Enum.Parse(typeof(Channel), fields[1]);
				DateTime timestamp = DateTime.Parse(fields[2], CultureInfo.InvariantCulture);
				// The text was written as UTC but parses as Unspecified; marking it Utc keeps
				// ToUniversalTime in the constructor from shifting it a second time.
				timestamp = DateTime.SpecifyKind(timestamp, DateTimeKind.Utc);
				// Unpacks the inner id list; an empty field gives null ids, which
				// EnumerableToString accepts.
				var textReader = new Microsoft.VisualBasic.FileIO.TextFieldParser(new StringReader(fields[6]));
				textReader.HasFieldsEnclosedInQuotes = true;
				textReader.Delimiters = new[] { "," };
				string[] ids = textReader.ReadFields();
				return new Message(deliveryReceipt, channel, timestamp, fields[3], fields[4], fields[5], ids);
			}
			return null;
		}
	}
}
