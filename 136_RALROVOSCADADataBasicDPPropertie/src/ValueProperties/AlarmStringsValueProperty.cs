/*
 * Stores an AlarmStrings value on a data point as a server property, and AlarmStrings is its only
 * get and set type. Every stored value and every read goes through AlarmStrings.Clone, so the
 * array held here is not the one a caller passed in or received. Changes are found with
 * AlarmStrings ==, and the value is serialized after the base content as child object "v".
 */
using System;
using System.Windows;

using RALROVO.Core;
using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.History;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
	[SerializationGuid("5D550991-D8D7-40F9-9426-C5234757E563")]
	public class AlarmStringsValueProperty : DPValueProperty
	{
		private static readonly Type[] m_SupportedGetTypes=new Type[] {typeof(AlarmStrings)};
		private static readonly Type[] m_SupportedSetTypes=new Type[] {typeof(AlarmStrings)};

		/// <summary>
		/// The default struct has a null record array until a value is set or read from storage.
		/// </summary>
		private AlarmStrings m_Value;

		public AlarmStringsValueProperty(DataPoint parentDataPoint) : this("???", string.Empty, parentDataPoint) { }

	    public AlarmStringsValueProperty(string name, string unit, DataPoint parentDataPoint) : base(name, unit, parentDataPoint) { }


		#region DPProperty implementation
		public override bool IsServerProperty
		{
			get {return true;}
		}

		public override Type[] SupportedGetTypes
		{
			get {return m_SupportedGetTypes;}
		}

		public override Type[] SupportedSetTypes
		{
			get {return m_SupportedSetTypes;}
		}

        #endregion


		#region DPValueProperty implementation, guarded by DPData.LockForDPPropertyAccess

		protected override void SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(object value, ValuePropertyAttributes attributes, bool initOnly)
		{
			CheckSetValue(value);

			// The attribute update result seeds valueChanged, so a change in attributes alone
			// still raises the notification.
			var valueChanged=m_ValueAttributes_UseSetAndIndicateChangeForSets.SetAndIndicateChange(attributes);

			var castValue=(AlarmStrings)value;
			// Element-wise ==: a value with the same texts in the same order leaves the field
			// untouched.
			if (m_Value!=castValue)
			{
				valueChanged=true;

				// Cloned so that later edits to the caller's array don't alter the stored records.
				m_Value=castValue.Clone();
			}

			if (valueChanged)
			    LaunchDPPropertyChanged_MustBeCalledUnderSyncLockForDPPropertyAccess(initOnly);
		}

	    protected override object GetValue_AlreadyLockedBySyncLockForDPPropertyAccess() {
			// Each read hands out a fresh array copy, so editing it does not touch m_Value.
			return m_Value.Clone();
		}

		protected override object GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess(Type t)
		{
			CheckGetValue(t);

			if (t==typeof(AlarmStrings)) return m_Value.Clone();

			throw new ApplicationException("Unexpected exception in GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess.");
		}		
		#endregion

		#region IRalrovoSerializable sub-class codec implementation
		public override string DefaultName
		{
			get {return "alrStrsValue";}
		}

		protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader)
		{
			base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);

			// Base content first, then "v", the order WriteContent uses.
			this.m_Value=reader.ReadObject<AlarmStrings>(BasicDPPropertiesPlugin.Namespaces.Props,"v");
		}

		protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer)
		{
			base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);

			writer.WriteObject(BasicDPPropertiesPlugin.Namespaces.Props,"v",m_Value);
		}
		#endregion
	}
}
