using System;
using System.Collections.Generic;


using System.Diagnostics;

using RALROVO.Core.Persistence.Serialization;

using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.History;
using RALROVO.SCADA.Shared.Runtime;
using RALROVO.SCADA.Shared.Plugins;

using RALROVO.JalmeDor.RT2Com.Shared;

namespace RALROVO.SCADA.Data.CommunicationDPPropertiesRT2
{
	/// <summary>
	/// The serialization GUID identifies this type in saved projects, so changing it breaks
	/// loading.
	/// </summary>
	[SerializationGuid("C14B6EC6-B39A-41E3-84BE-07ECB7778E45")]
	public class StringRt2CommunicationValueProperty: Rt2CommunicationValueProperty {
		#region Fields
		/// <summary> Backing field holding the property value. </summary>
		private String m_Value;
		#endregion Fields

		#region Constructors
		/// <summary>
		/// The placeholder name "???" is used when only a data point is given.
		/// </summary>
		public StringRt2CommunicationValueProperty(DataPoint parentDataPoint)
			: this("???", String.Empty, parentDataPoint) {
		}
		public StringRt2CommunicationValueProperty(String name, string unit, DataPoint parentDataPoint)
			: base(name, unit, parentDataPoint) {
		}
		#endregion Constructors

		#region Public properties
		/// <summary>
		/// List of currently supported value types for GetTypedGetValue()
		/// </summary>
		public override Type[] SupportedGetTypes {
			get { return m_SupportedGetTypes; }
		}
		private static readonly Type[] m_SupportedGetTypes = new Type[] { typeof(String) };

		/// <summary>
		/// List of currently supported value types for SetTypedValue()
		/// </summary>
		public override Type[] SupportedSetTypes {
			get { return m_SupportedSetTypes; }
		}
		private static readonly Type[] m_SupportedSetTypes = new Type[] { typeof(String) };
		#endregion Public properties

		#region Private members
		/// <summary>
		/// Gets typed value.
		/// </summary>
		/// <param name="t">Type to get as.</param>
		/// <returns>Value in the demanded type.</returns>
		/// <remarks>
		///	Typically implementation - always must be aware of SyncLockForDPPropertyAccess.
		///		if(t == typeof(Int64)) {
		///			return m_BackingField;
		///		}
		///		else {
		///			throw new Exception(......)
		///		}
		///	.
		/// </remarks>
		protected override Object GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess(Type t) {
			CheckGetValue(t);
			if (t == typeof(String)) {
				return m_Value;
			}
			else {
				throw new ApplicationException("Unexpected exception in GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess.");
			}
		}

		/// <summary>
		/// Assigns new value to the DataPoint property and computes status of the property change.
		/// </summary>
		/// <param name="newValue">New value which will be assigned into the property (or compared to the value in the property).</param>
		/// <param name="setBackingField">Indicating whether the item value shall be really assigned.</param>
		/// <returns>true whether the property has been changed.</returns>
		/// <remarks>SyncLockForDPPropertyAccess shall be issued by the caller of this method.</remarks>
		protected override bool SetValuesAndIndicateChange_AlreadyLockedBySyncLockForDPPropertyAccess(Object newValue, bool setBackingField) {
			// Convert.ToString turns null into an empty string, so null and "" count as the same
			// value.
			String val = Convert.ToString(newValue);
			if (m_Value != val) {
				// When setBackingField is false, this only reports whether the value would change.
				if (setBackingField) {
					m_Value = val;
				}
				return true;
			}
			else {
				return false;
			}
		}

		/// <summary>
		/// Returns the DPProperty value (implicitly represented in the DataPoint's dynamic property).
		/// </summary>
		/// <remarks>SyncLockForDPPropertyAccess shall be issued by the caller of this method.</remarks>
		protected override Object GetValue_AlreadyLockedBySyncLockForDPPropertyAccess() {
			return m_Value;
		}

		protected override bool AddToHistory_AlreadyCheckedSetType(ValuePropertyHistoryItem historyItem) {
			try {
				// The value is converted to a string before it is added to history; a conversion
				// or add failure is logged and reported as false, not thrown.
				historyItem.Value = Convert.ToString(historyItem.Value);
				m_HistoryEnvironment.History.Add(historyItem);
				return true;
			}
			catch (Exception exception) {
				ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Warning, 0, "Problem with history conversion: {0}", exception.ToString());
			}
			return false;
		}
		#endregion Private members

		#region Public properties
		/// <summary>
		/// Gets the default serialization name this class instances may be serialized with.
		/// </summary>
		public override string DefaultName {
			get { return "stringValue"; }
		}
		#endregion Public properties

		#region Overriden members
		#region (De)serialization
		/// <summary>
		/// Reads the DP property content.
		/// </summary>
		/// <param name="reader">Reader used for reading content of the DP property.</param>
		/// <remarks>SyncLockForDPPropertyAccess shall be issued by the caller of this method.</remarks>
		protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader) {
			base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);

			// A missing element loads as an empty string.
			m_Value = reader.ReadValueAsElement<String>(PropertiesLibrary.CommunicationPropertiesXmlNamespace, "v", String.Empty);
		}

		/// <summary>
		/// Writes the DP property content (attributes are allowed to be written too, but only content system shall be used for serialization).
		/// </summary>
		/// <param name="writer">Writer used for writing content of the DP property.</param>
		/// <remarks>SyncLockForDPPropertyAccess shall be issued by the caller of this method.</remarks>
		protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer) {
			base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);

			writer.WriteValueAsElement(PropertiesLibrary.CommunicationPropertiesXmlNamespace, "v", m_Value);
		}
		#endregion (De)serialization
		#endregion Overriden members
	}
}
