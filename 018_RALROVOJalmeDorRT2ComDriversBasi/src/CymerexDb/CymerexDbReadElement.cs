/*
 * Read element that holds its key address and the last value stored by the driver, and converts
 * that value on request into the type a caller asks for. A static table maps each supported target
 * type (double, long, string, DateTime) to a converter. Any other target type, or no stored value,
 * gives an invalid null result. The communication error flag is passed through unchanged in every
 * case.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Db.Server.Shared;
using RALROVO.JalmeDor.RT2Com.Shared;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.CymerexDb
{
	[SerializationGuid("874F05DE-A388-4320-BF2A-15D059C2E809")]
	public class CymerexDbReadElement : ReadElement
	{
		private delegate object ValueConverterDelegate(IConversionContext conversionContext, CymerexDbReadElement instance, ref VariableValue varValue, out bool validConversion);

		/// <summary>
		/// Filled once in the static constructor. Lookups are by exact Type, so a request for int
		/// or float finds no entry and yields an invalid result.
		/// </summary>
		private static readonly Dictionary<Type, ValueConverterDelegate> m_ConversionTable;

		/// <summary>
		/// Written by the driver on each read: either a matched value with the device's error
		/// verdict, or null with CommError set.
		/// </summary>
		internal VariableValue m_ValueFromDriver;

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

		static CymerexDbReadElement()
		{
			m_ConversionTable = new Dictionary<Type, ValueConverterDelegate>();
			m_ConversionTable[typeof(double)] = ConvertToDouble;
			m_ConversionTable[typeof(long)] = ConvertToInt64;
			m_ConversionTable[typeof(string)] = ConvertToString;
			m_ConversionTable[typeof(DateTime)] = ConvertToDateTime;
		}

		public override void ReadFrom(IReader reader)
		{
			base.ReadFrom(reader);
			m_Addr = reader.ReadObject<CymerexDbElementAddr>("http://dev.jalmedor.eu/rt2com", "a", new object[0]);
		}

		public override void WriteTo(IWriter writer)
		{
			base.WriteTo(writer);
			writer.WriteObject("http://dev.jalmedor.eu/rt2com", "a", m_Addr);
		}

		public override GetValueItem GetValue_ShouldBeCalledFromUpdateCallback(IConversionContext conversionContext, Type typeToConvertTo)
		{
			GetValueItem result = default(GetValueItem);
			result.ComError = m_ValueFromDriver.CommError;
			if (m_ValueFromDriver.Value != null)
			{
				// The timestamp comes from the stored value's GoodThrough; with no value the
				// current UTC time stands in so the result still carries a time.
				result.Timestamp = m_ValueFromDriver.Value.GoodThrough;
			}
			else
			{
				result.Timestamp = DateTime.UtcNow;
			}
			if (m_ValueFromDriver.Value != null && m_ConversionTable.TryGetValue(typeToConvertTo, out var value))
			{
				// The converter reports through ValidValue whether the stored value's own type
				// could be converted to the requested one.
				result.Value = value(conversionContext, this, ref m_ValueFromDriver, out result.ValidValue);
			}
			else
			{
				result.ValidValue = false;
				result.Value = null;
			}
			return result;
		}

		/// <summary>
		/// Accepts Int64 as is and Boolean as 1 or 0. A Double source is rejected rather than
		/// rounded, so 2.5 gives an invalid null result.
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
			default:
				validConversion = false;
				return null;
			}
		}

		/// <summary>
		/// Widens Int64 to double and maps Boolean to 1.0 or 0.0, so Int64 7 becomes 7.0 and true
		/// becomes 1.0; String and DateTime sources are rejected.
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
			default:
				validConversion = false;
				return null;
			}
		}

		/// <summary>
		/// Only an exact type match converts, with no formatting, so a Double source asked for as
		/// string is invalid.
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
		/// Only a DateTime source converts; any other source type is rejected.
		/// </summary>
		private static object ConvertToDateTime(IConversionContext conversionContext, CymerexDbReadElement instance, ref VariableValue varValue, out bool validConversion)
		{
			validConversion = true;
			if (varValue.Value.HistoryValueType == HistoryValueType.DateTime)
			{
				return varValue.Value.DateTimeValue;
			}
			validConversion = false;
			return null;
		}
	}
}
