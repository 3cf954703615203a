/*
 * Exposes a single TPGValue as a communication value property that accepts and returns only
 * TPGValue. The base class gets a new TPGCommunicationVariable with Input access, an empty second
 * text and a new Guid, while the value itself lives in m_Value. Setting checks the type and then
 * passes the cast value to the base. Change detection compares values with TPGValue.Equals. The
 * value is persisted as one XML string element named v.
 */
using System;

using RALROVO.Core.Persistence.Serialization;

using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

using RALROVO.SCADA.Shared.Data;

using RALROVO.SCADA.Data.CommunicationDPProperties.ExtensionMethods;

namespace RALROVO.SCADA.Data.CommunicationDPProperties
{
	/// <summary>
	/// If not stated directly otherwise each method requires to be executed inside lock
	/// held by <see cref="SyncLockForDPPropertyAccess"/>.
	/// </summary>
	[SerializationGuid("D03C1F1A-6122-47F3-AB9E-068E0EF711AD")]
	public class TPGCommunicationValueProperty : CommunicationValueProperty
	{
		private TPGValue m_Value;
		/// <summary>
		/// Static arrays shared by every instance, each listing TPGValue alone.
		/// </summary>
		private static readonly Type[] m_SupportedGetTypes = new Type[] { typeof(TPGValue) };
		private static readonly Type[] m_SupportedSetTypes = new Type[] { typeof(TPGValue) };


		public TPGCommunicationValueProperty(DataPoint parentDataPoint)
			: this("???", string.Empty, parentDataPoint, DateTimeKindTreatment.UTC) { }


		public TPGCommunicationValueProperty(string name, string unit, DataPoint parentDataPoint, DateTimeKindTreatment dateTimeKind = DateTimeKindTreatment.UTC)
			: base(new TPGCommunicationVariable(name, string.Empty, ValueAccess.Input, default(TPGValue), Guid.NewGuid()), unit, parentDataPoint, dateTimeKind) { }


		public override Type[] SupportedGetTypes { get { return m_SupportedGetTypes; } }


		public override Type[] SupportedSetTypes { get { return m_SupportedSetTypes; } }


		protected override object GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess(Type t)
		{
			base.CheckGetValue(t);

			if (t == typeof(TPGValue))
			{
				// Returns the stored instance itself, whereas GetValue returns m_Value.Clone().
				return m_Value;
			}
			else
			{
				// Any requested type other than TPGValue ends here.
				throw new ApplicationException("Unexpected exception in GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess.");
			}
		}


		protected override void SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(object value, ValuePropertyAttributes attributes, bool initOnly)
		{
			base.CheckSetValue(value);

			base.SetValue_AlreadyLockedBySyncLockForDPPropertyAccess((TPGValue)value, attributes, initOnly);
		}


		protected override bool ValuesEqual_AlreadyLockedBySyncLockForDPPropertyAccess(object value)
		{
			return m_Value.Equals(value);
		}


		/// <summary>
		/// Reports a change whenever Equals says the values differ, even when setBackingField is
		/// false and m_Value keeps the old value.
		/// </summary>
		protected override bool SetValuesAndIndicateChange_AlreadyLockedBySyncLockForDPPropertyAccess(object newValue, bool setBackingField)
		{
			if (!m_Value.Equals(newValue))
			{
				if (setBackingField)
				{
					m_Value = (TPGValue)newValue;
				}

				return true;
			}
			else
			{
				return false;
			}
		}


		protected override object GetValue_AlreadyLockedBySyncLockForDPPropertyAccess()
		{
			return m_Value.Clone();
		}


		public override string DefaultName { get { return "tpgValue"; } }


		protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader)
		{
			base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);

			// The default passed is the minimal well-defined value converted to XML, which
			// CreateFromXMLString then parses back.
			m_Value = TPGValueExtensions.CreateFromXMLString(reader.ReadValueAsElement<string>("http://dev.jalmedor.eu/scada/comm-props", "v", TPGValueExtensions.GetXMLString(TPGValue.CreateMinimalWellDefined())));
		}


		protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer)
		{
			base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);

			writer.WriteValueAsElement<string>("http://dev.jalmedor.eu/scada/comm-props", "v", m_Value.GetXMLString());
		}
	}
}
