using System;
using System.Collections.Generic;



using RALROVO.Core.Persistence.Serialization;

using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.History;
using RALROVO.SCADA.Shared.Runtime;
using RALROVO.SCADA.Shared.Plugins;

using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.RT2Com.Shared;

using RALROVO.SCADA.Data.CommunicationDPProperties.ExtensionMethods;

namespace RALROVO.SCADA.Data.CommunicationDPPropertiesRT2.AlvoTix
{
	/// <summary>
	/// The serialization GUID identifies this type in saved projects, so changing it breaks
	/// loading.
	/// </summary>
	[SerializationGuid("9159030E-72C7-4AAF-BBBF-439C42EBA946")]
	public class TPGAlvoTixCommunicationValueProperty: Rt2CommunicationValueProperty {
		#region Fields
		/// <summary> Backing field holding the property value. </summary>
		private TPGValue m_Value;
		#endregion Fields

		#region Constructors
		public TPGAlvoTixCommunicationValueProperty(DataPoint parentDataPoint)
			: this("???", String.Empty, parentDataPoint) {
		}
		public TPGAlvoTixCommunicationValueProperty(String name, string unit, DataPoint parentDataPoint)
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
		private static readonly Type[] m_SupportedGetTypes = new Type[] { typeof(TPGValue) };

		/// <summary>
		/// List of currently supported value types for SetTypedValue()
		/// </summary>
		public override Type[] SupportedSetTypes {
			get { return m_SupportedSetTypes; }
		}
		private static readonly Type[] m_SupportedSetTypes = new Type[] { typeof(TPGValue) };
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
			if (t == typeof(TPGValue)) {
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
			// m_Value must be non-null here; it is set when content is read, so a freshly
			// constructed property has to be read before use.
			if (!m_Value.Equals(newValue)) {
				if (setBackingField) {
					// The cast throws if a non-TPGValue reaches this method with setBackingField
					// true.
					m_Value = (TPGValue)newValue;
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
			// A clone is returned so callers cannot change the stored value.
			return m_Value.Clone();
		}
		#endregion Private members

		#region Public properties
		/// <summary>
		/// Gets the default serialization name this class instances may be serialized with.
		/// </summary>
		public override string DefaultName {
			get { return "tpgValue"; }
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

			// The default is the XML of a minimal well-defined value, so a missing element still
			// produces a usable TPGValue.
			m_Value = reader.ReadValueAsElement<String>(PropertiesLibrary.CommunicationPropertiesXmlNamespace, "v", TPGValueExtensions.GetXMLString(TPGValue.CreateMinimalWellDefined())).CreateFromXMLString();
		}

		/// <summary>
		/// Writes the DP property content (attributes are allowed to be written too, but only content system shall be used for serialization).
		/// </summary>
		/// <param name="writer">Writer used for writing content of the DP property.</param>
		/// <remarks>SyncLockForDPPropertyAccess shall be issued by the caller of this method.</remarks>
		protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer) {
			base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);

			// Stored as an XML string, which is the same format that ReadContent parses back.
			writer.WriteValueAsElement<String>(PropertiesLibrary.CommunicationPropertiesXmlNamespace, "v", m_Value.GetXMLString());
		}
		#endregion (De)serialization
		#endregion Overriden members
	}
}
