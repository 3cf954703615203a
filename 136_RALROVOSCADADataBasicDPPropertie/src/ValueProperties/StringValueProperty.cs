using System;

using RALROVO.Core.Utility;
using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Serialization;

using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.History;
using RALROVO.SCADA.Shared.Plugins.DPProperties;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
	/// <summary>
	/// A value property for a string value.
	/// </summary>
	[SerializationGuid("177E726A-3180-4152-BEF2-6254E7055E1F")]
	public class StringValueProperty
		: SimpleValueProperty<string>
	{
		/// <summary>
		/// Ctor.
		/// </summary>
		/// <param name="parentDataPoint">The containing datapoint.</param>
		public StringValueProperty(DataPoint parentDataPoint)
			: this("???", string.Empty, parentDataPoint)
		{ }

		/// <summary>
		/// Ctor.
		/// </summary>
		/// <param name="name">The name of the value collection.</param>
		/// <param name="unit">The unit, if any.</param>
		/// <param name="parentDataPoint">The containing datapoint.</param>
		public StringValueProperty(string name, string unit, DataPoint parentDataPoint)
			: base(name, unit, parentDataPoint)
		{ }

		private static readonly Type[] m_SupportedGetTypes = new Type[] { typeof(string) };

		/// <summary>
		/// Supports 1 type.
		/// </summary>
		public override Type[] SupportedGetTypes { get { return m_SupportedGetTypes; } }

		private static readonly Type[] m_SupportedSetTypes = new Type[] { typeof(string) };

		/// <summary>
		/// Supports 1 type.
		/// </summary>
		public override Type[] SupportedSetTypes { get { return m_SupportedSetTypes; } }

		protected override void SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(object value, ValuePropertyAttributes attributes, bool initOnly)
		{
			CheckSetValue(value);
			// Any accepted value is turned into a string with ToString, and a null value throws
			// here.
			base.SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(value.ToString(), attributes, initOnly);
		}

		/// <summary>
		/// This method assumes that the caller has already locked on 
		/// SyncLockForDPValueDirectAccess and that the type has already been verified
		/// through CheckSetValue.
		/// 
		/// The default implementation converts the typed value to a string
		/// representation, then adds the value to the history environment.
		/// 
		/// Inheriting types requiring more full support of history should
		/// override this method.
		/// </summary>
		/// <param name="historyItem">The value.</param>
		/// <returns>True, if the value was added to the history.</returns>
		protected override bool AddToHistory_AlreadyCheckedSetType(ValuePropertyHistoryItem historyItem)
		{
			try
			{
				// Convert the value to string
				historyItem.Value = Convert.ToString(historyItem.Value);
				// The value is replaced by its string form before it is stored in history; a
				// conversion failure is logged and the method returns false.
				m_HistoryEnvironment.History.Add(historyItem);
				return true;
			}
			catch (Exception ex)
			{
				ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Problem with history conversion: {0}", ex.ToString());
			}
			return false;
		}

		protected override bool ValuesEqual_AlreadyLockedBySyncLockForDPPropertyAccess(string newValue)
		{
			// Equality is ordinal and case-sensitive; two nulls count as equal.
			return this.m_Value == newValue;
		}

		public override string DefaultName
		{
			get { return "stringValue"; }
		}

		protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(RALROVO.Core.Persistence.Serialization.IReader reader)
		{
			base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);
			// The value read from storage is interned, so equal texts share a single instance.
			this.m_Value = this.m_Value.InternSafe();
		}
	}

	/// <summary>
	/// String value describer.
	/// </summary>
	public class StringValuePropertyDescription
		: DPPropertyDescription
	{
		/// <summary>
		/// Ctor.
		/// </summary>
		public StringValuePropertyDescription()
			: base("String variable")
		{ }

		#region DPPropertyDescription Members

		public override bool IsActionProperty { get { return false; } }

		public override DPProperty CreateInstance(params object[] creationParameters)
		{
			// creationParameters must hold a string name at index 0 and a DataPoint at index 1;
			// the unit is always empty.
			return new StringValueProperty((string)creationParameters[0], string.Empty, (DataPoint)creationParameters[1]);
		}

		#endregion
	}
}
