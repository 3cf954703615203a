/*
 * Holds the last value and comm-error flag the driver stored for one variable. On request it
 * converts them into a GetValueItem of the requested .NET type. A static table maps each supported
 * target type to a converter that switches on the stored value's history type. A missing value, an
 * unsupported target type or an unconvertible source type gives an invalid value.
 */
using System;

using RALROVO.Db.Server.Shared;
using RALROVO.JalmeDor.RT2Com.Shared;

using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Serialization;

using System.Collections.Generic;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.CymerexDb
{
	[SerializationGuid("874F05DE-A388-4320-BF2A-15D059C2E809")]
	public class CymerexDbReadElement : ReadElement
	{
		/// <summary>
		/// Filled once in the static constructor with converters for Double, Int64, String and
		/// DateTime. Any other requested type is reported as invalid.
		/// </summary>
		private static readonly Dictionary<Type, ValueConverterDelegate> m_ConversionTable;
		delegate object ValueConverterDelegate(IConversionContext conversionContext, CymerexDbReadElement instance, ref VariableValue varValue, out bool validConversion);

		static CymerexDbReadElement()
		{
			m_ConversionTable = new Dictionary<Type, ValueConverterDelegate>();
			m_ConversionTable[typeof(Double)] = new ValueConverterDelegate(ConvertToDouble);
			m_ConversionTable[typeof(Int64)] = new ValueConverterDelegate(ConvertToInt64);
			m_ConversionTable[typeof(String)] = new ValueConverterDelegate(ConvertToString);
			m_ConversionTable[typeof(DateTime)] = new ValueConverterDelegate(ConvertToDateTime);
		}

		/// <summary>
		/// The driver's UpdateElement and ReadFromDevice write this, and
		/// GetValue_ShouldBeCalledFromUpdateCallback reads it.
		/// </summary>
		internal VariableValue m_ValueFromDriver;

		public CymerexDbReadElement()
			: base()
		{
		}

		private CymerexDbElementAddr m_Addr;

		public CymerexDbElementAddr Addr
		{
			get
			{
				return m_Addr;
			}
			set
			{
				m_Addr = value;
			}
		}

		public override void ReadFrom(IReader reader)
		{
			base.ReadFrom(reader);
			this.m_Addr = reader.ReadObject<CymerexDbElementAddr>("http://dev.vendor.example/rt2com", "a");
		}

		public override void WriteTo(IWriter writer)
		{
			base.WriteTo(writer);
			writer.WriteObject("http://dev.vendor.example/rt2com", "a", this.m_Addr);
		}

		public override GetValueItem GetValue_ShouldBeCalledFromUpdateCallback(IConversionContext conversionContext, Type typeToConvertTo)
		{
			GetValueItem result = new GetValueItem();
			result.ComError = this.m_ValueFromDriver.CommError;
			if (m_ValueFromDriver.Value != null)
			{
				// A stored value is stamped with its GoodThrough time. Without a value, the
				// current UTC time is used.
				result.Timestamp = m_ValueFromDriver.Value.GoodThrough;
			}
			else
			{
				result.Timestamp = DateTime.UtcNow;
			}
			if (m_ValueFromDriver.Value == null || !m_ConversionTable.TryGetValue(typeToConvertTo, out ValueConverterDelegate converterDelegate))
			{
				result.ValidValue = false;
				result.Value = null;
			}
			else
			{
				// The converter sets ValidValue through its out parameter.
				result.Value = converterDelegate(conversionContext, this, ref m_ValueFromDriver, out result.ValidValue);
			}
			return result;
		}

		/// <summary>
		/// Double is truncated toward zero, so 2.9 gives 2 and -2.9 gives -2. Boolean true gives 1
		/// and false gives 0. Any other history type is invalid.
		/// </summary>
		private static object ConvertToInt64(IConversionContext conversionContext, CymerexDbReadElement instance, ref VariableValue varValue, out bool validConversion)
		{
			validConversion = true;
			switch (varValue.Value.HistoryValueType)
			{
				case HistoryValueType.Int64:
					return varValue.Value.Int64Value;
				case HistoryValueType.Boolean:
					return varValue.Value.BooleanValue.Value ? 1L : 0L;
				case HistoryValueType.Double:
					return (Int64)(varValue.Value.DoubleValue.Value);
			}
			validConversion = false;
			return null;
		}

		/// <summary>
		/// Int64 is widened and Boolean becomes 1.0 or 0.0. String and date values are invalid.
		/// </summary>
		private static object ConvertToDouble(IConversionContext conversionContext, CymerexDbReadElement instance, ref VariableValue varValue, out bool validConversion)
		{
			validConversion = true;
			switch (varValue.Value.HistoryValueType)
			{
				case HistoryValueType.Double:
					return varValue.Value.DoubleValue;
				case HistoryValueType.Int64:
					return (double)varValue.Value.Int64Value.Value;
				case HistoryValueType.Boolean:
					return varValue.Value.BooleanValue.Value ? 1.0 : 0.0;
			}
			validConversion = false;
			return null;
		}

		/// <summary>
		/// Only String history values convert. Numbers are not formatted as text.
		/// </summary>
		private static object ConvertToString(IConversionContext conversionContext, CymerexDbReadElement instance, ref VariableValue varValue, out bool validConversion)
		{
			validConversion = true;
			if (varValue.Value.HistoryValueType == HistoryValueType.String)
			{
				return varValue.Value.StringValue;
			}
			validConversion = false;
			return null;
		}

		/// <summary>
		/// Only ISODateTime history values convert. Other types, strings included, are invalid.
		/// </summary>
		private static object ConvertToDateTime(IConversionContext conversionContext, CymerexDbReadElement instance, ref VariableValue varValue, out bool validConversion)
		{
			validConversion = true;
			if (varValue.Value.HistoryValueType == HistoryValueType.ISODateTime)
			{
				return varValue.Value.DateTimeValue;
			}
			validConversion = false;
			return null;
		}
	}
}
