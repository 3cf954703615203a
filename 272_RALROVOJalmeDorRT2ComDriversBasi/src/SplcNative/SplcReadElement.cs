/*
 * Holds one readable Splc value: its address and the raw VariableValue that the driver or parser
 * stores into m_ValueFromDriver. When a consumer asks for a value of a given .NET type, a static
 * table picks a converter for that type. The converter maps the raw Splc variable type to the
 * requested one and reports whether the conversion succeeded. Quality and timestamp come from the
 * raw value whatever the result of the conversion.
 */
using System;
using System.Collections.Generic;

using RALROVO.Core.Persistence.Serialization;
using RALROVO.JalmeDor.RT2Com.Shared;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.SplcNative
{
	[SerializationGuidAttribute("7B047602-40DA-4095-9093-062BA30FD15E")]
	public class SplcReadElement : ReadElement
	{
		private SplcElementAddr m_Addr;
		/// <summary>
		/// This field is internal so the driver can assign it directly. It is passed by ref to the
		/// converters.
		/// </summary>
		internal VariableValue m_ValueFromDriver;

		#region Public properties
		public SplcElementAddr Addr
		{
			get { return m_Addr; }
			set { m_Addr = value; }
		}

		#endregion
		
		#region Constructor
		public SplcReadElement()
		{
		}

		#endregion

		#region IRalrovoSerializable Members

		/// <summary>
		/// Base state is read before the address, in the same order WriteTo writes them.
		/// </summary>
		public override void ReadFrom (IReader reader)
		{
			base.ReadFrom(reader);
			m_Addr = reader.ReadObject<SplcElementAddr>("http://dev.example/rt2com", "a");
		}

		public override void WriteTo (IWriter writer)
		{
			base.WriteTo(writer);
			writer.WriteObject("http://dev.example/rt2com", "a", m_Addr);
		}

		#endregion

		#region ICommElement Members

		public override GetValueItem GetValue_ShouldBeCalledFromUpdateCallback(IConversionContext conversionContext, Type typeToConvertTo)
		{
			GetValueItem getValItem = new GetValueItem();
			// Any quality that contains the Bad bit, such as the Bad|CommError set after a failed
			// read, counts as a communication error.
			getValItem.ComError = (m_ValueFromDriver.Quality & Splc.ValueQuality.Bad) == Splc.ValueQuality.Bad;
			getValItem.Timestamp = m_ValueFromDriver.Timestamp;

			ValueConverterDelegate converterMethod;
			// Requested types that are not in the table, such as int or float, give a null value
			// and ValidValue false.
			if (s_ConversionTable.TryGetValue(typeToConvertTo, out converterMethod))
			{
				getValItem.Value = converterMethod(conversionContext, this, ref m_ValueFromDriver, out getValItem.ValidValue);
			}
			else
			{
				getValItem.ValidValue = false;
				getValItem.Value = null;
			}

			return getValItem;
		}

		#endregion

		#region Conversion tables
		private delegate object ValueConverterDelegate(IConversionContext conversionContext, SplcReadElement instance, ref VariableValue varValue, out bool validConversion);
		private static readonly System.Collections.Generic.Dictionary<Type, ValueConverterDelegate> s_ConversionTable;
		/// <summary>
		/// Exactly seven target types are registered. The dictionary is filled once here and only
		/// read afterwards.
		/// </summary>
		static SplcReadElement()
		{
			s_ConversionTable = new System.Collections.Generic.Dictionary<Type, ValueConverterDelegate>();
			s_ConversionTable[typeof(double)] = ConvertToDouble;
			s_ConversionTable[typeof(bool)] = ConvertToBool;
			s_ConversionTable[typeof(Int64)] = ConvertToInt64;
			s_ConversionTable[typeof(DateTime)] = ConvertToDateTime;
			s_ConversionTable[typeof(BasicTpgValue)] = ConvertToTpg;
			s_ConversionTable[typeof(String)] = ConvertToString;
			s_ConversionTable[typeof(TimeSpan)] = ConvertToTimeSpan;
		}

		/// <summary>
		/// Booleans become 1.0 or 0.0, integers are widened, and strings are parsed with
		/// Double.Parse using the current culture. A parse failure or any other variable type gives
		/// null with validConversion false.
		/// </summary>
		private static object ConvertToDouble(IConversionContext conversionContext, SplcReadElement instance, ref VariableValue varValue, out bool validConversion)
		{
			validConversion = true;
			switch (varValue.VarType)
			{
				case Splc.VariableType.VT_Double:
					return varValue.Value;

				case Splc.VariableType.VT_Bool:
					return (bool)varValue.Value ? 1.0 : 0.0;

				case Splc.VariableType.VT_Int64:
					return (double)(Int64)varValue.Value;

				case Splc.VariableType.VT_String:
					try
					{
						return Double.Parse(varValue.Value.ToString());
					}
					catch { }
					break;
			}
			validConversion = false;
			return null;
		}
		private static object ConvertToBool(IConversionContext conversionContext, SplcReadElement instance, ref VariableValue varValue, out bool validConversion)
		{
			validConversion = true;
			switch (varValue.VarType)
			{
				case Splc.VariableType.VT_Bool:
					return varValue.Value;

				case Splc.VariableType.VT_Double:
					// Only strictly positive numbers give true, so both 0 and -1 give false.
					return (double)varValue.Value > 0;

				case Splc.VariableType.VT_Int64:
					return (Int64)varValue.Value > 0;

				case Splc.VariableType.VT_String:
					try
					{
						return Boolean.Parse(varValue.Value.ToString());
					}
					catch { }
					break;
			}
			validConversion = false;
			return null;
		}
		private static object ConvertToInt64(IConversionContext conversionContext, SplcReadElement instance, ref VariableValue varValue, out bool validConversion)
		{
			validConversion = true;
			switch (varValue.VarType)
			{
				case Splc.VariableType.VT_Double:
					// The cast truncates toward zero: 2.9 becomes 2 and -2.9 becomes -2.
					return (Int64)((double)varValue.Value);

				case Splc.VariableType.VT_Bool:
					return (bool)varValue.Value ? (Int64)1 : (Int64)0;

				case Splc.VariableType.VT_Int64:
					return (Int64)varValue.Value;

				case Splc.VariableType.VT_String:
					try
					{
						return Int64.Parse(varValue.Value.ToString());
					}
					catch { }
					break;
			}
			validConversion = false;
			return null;
		}
		/// <summary>
		/// Unlike the other converters, failure here returns DateTime.MinValue instead of null,
		/// still with validConversion false.
		/// </summary>
		private static object ConvertToDateTime(IConversionContext conversionContext, SplcReadElement instance, ref VariableValue varValue, out bool validConversion)
		{
			switch (varValue.VarType)
			{
				case Splc.VariableType.VT_String:
					{
						try
						{
							validConversion = true;
							return DateTime.Parse(varValue.Value.ToString());
						}
						catch { }
					}
					break;

				case Splc.VariableType.VT_DateTime:
					validConversion = true;
					return ((DateTime)varValue.Value);

			}
			validConversion = false;
			return DateTime.MinValue;
		}

		private static object ConvertToTpg (IConversionContext conversionContext, SplcReadElement instance, ref VariableValue varValue, out bool validConversion)
		{
			if (varValue.VarType == Splc.VariableType.VT_TPG)
			{
				validConversion = true;
				return ((BasicTpgValue)varValue.Value);
			}
			else
			{
				validConversion = false;
				return null;
			}
		}

		/// <summary>
		/// Numbers and booleans use their default ToString, so the text follows the current
		/// culture. DateTime and TPG values are reported as not convertible.
		/// </summary>
		private static object ConvertToString(IConversionContext conversionContext, SplcReadElement instance, ref VariableValue varValue, out bool validConversion)
		{
			validConversion = true;
			switch (varValue.VarType)
			{
				case Splc.VariableType.VT_Double:
					return varValue.Value.ToString();

				case Splc.VariableType.VT_Bool:
					return varValue.Value.ToString();

				case Splc.VariableType.VT_Int64:
					return varValue.Value.ToString();

				case Splc.VariableType.VT_String:
					return varValue.Value;

				default:
					validConversion = false;
					return null;
			}
		}

		/// <summary>
		/// Numbers are read as 100 ns ticks, so an Int64 of 10,000,000 gives one second. Doubles
		/// are first truncated to whole ticks.
		/// </summary>
		private static object ConvertToTimeSpan (IConversionContext conversionContext, SplcReadElement instance, ref VariableValue varValue, out bool validConversion)
		{
			validConversion = true;
			switch (varValue.VarType)
			{
				case Splc.VariableType.VT_Double:
					return TimeSpan.FromTicks((Int64)((double)varValue.Value));

				case Splc.VariableType.VT_Int64:
					return TimeSpan.FromTicks((Int64)varValue.Value);

				default:
					validConversion = false;
					return null;
			}
		}
		#endregion
	}
}
