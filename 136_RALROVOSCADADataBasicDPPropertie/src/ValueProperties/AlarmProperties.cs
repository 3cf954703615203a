using System;

using RALROVO.Core;
using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
	/// <summary>
	/// Standard alarm visual properties.
	/// </summary>
	[SerializationGuid("475E9780-FD7F-40EA-91BF-475AE002E33A")]
	public struct AlarmProperties
		: IRalrovoSerializable, IStandardVisualProperties
	{
		/// <summary>
		/// Ctor.
		/// </summary>
		/// <param name="sendSms">Whether or not to send an SMS.</param>
		public AlarmProperties(bool sendSms)
			: this()
		{
			// The chained this() call is required so that every field of the struct is assigned
			// before the constructor body runs.
			SendSMS = sendSms;
		}

		#region IStandardVisualProperties Members

		StandardVisualPropertyType IStandardVisualProperties.PropertyType
		{ get { return StandardVisualPropertyType.Alarm; } }

		#endregion

		#region IRalrovoSerializable Members

		public string DefaultName { get { return "alrProps"; } }
		public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(GetType()); } }

		#endregion

		#region property

		/// <summary>
		/// If true, then an SMS should be sent.
		/// </summary>
		public bool SendSMS;

		#endregion

		#region IRalrovoSerializable Members

		public void ReadFrom(IReader reader)
		{
			this.SendSMS = reader.ReadValueAsElement<bool>("http://dev.example/scada/basic-props", "sms", false);
		}

		public void WriteTo(IWriter writer)
		{
			// The extra false argument is passed to the writer alongside the value; the reader
			// also falls back to false when "sms" is missing.
			writer.WriteValueAsElement<bool>("http://dev.example/scada/basic-props", "sms", this.SendSMS, false);
		}

		#endregion
	}
}
