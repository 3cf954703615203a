/*
 * Holds the latest value the driver stored for one element and converts it, on request, into the
 * type a consumer asks for. A static table maps each supported target type to a converter, and
 * each converter switches on the stored variant type. A target type missing from the table gives
 * an invalid, null result. Converters that parse strings swallow parse errors and report the value
 * invalid. The element's address is persisted under its own key after the base state.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.Splc;
using RALROVO.JalmeDor.RT2Com.Shared;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.SplcNative
{
    [SerializationGuid("7B047602-40DA-4095-9093-062BA30FD15E")]
    public class SplcReadElement : ReadElement
    {
        /// <summary>
        /// Filled once by the static constructor and only read afterwards; the keys are target
        /// types.
        /// </summary>
        static readonly Dictionary<Type, ValueConverterDelegate> m_ConversionTable = new Dictionary<Type, ValueConverterDelegate>();

        static SplcReadElement()
        {
            m_ConversionTable[typeof(double)] = ConvertToDouble;
            m_ConversionTable[typeof(bool)] = ConvertToBool;
            m_ConversionTable[typeof(Int64)] = ConvertToInt64;
            m_ConversionTable[typeof(DateTime)] = ConvertToDateTime;
            m_ConversionTable[typeof(BasicTpgValue)] = ConvertToTpg;
            m_ConversionTable[typeof(String)] = ConvertToString;
            m_ConversionTable[typeof(TimeSpan)] = ConvertToTimeSpan;
        }
        
        /// <summary>
        /// Written from the driver side; it is internal so code in this assembly can set it
        /// directly, as SplcNativeDriver does for diagnostics values and error quality.
        /// </summary>
        internal VariableValue m_ValueFromDriver;
        SplcElementAddr m_Addr;
        public SplcElementAddr Addr
        {
            get { return m_Addr; }
            set { m_Addr = value; }
        }
        
        public SplcReadElement()
            :
            base()
        {            
        }

        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);

            m_Addr = reader.ReadObject<SplcElementAddr>("http://schemas.example/rt2com", "a");
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);

            writer.WriteObject("http://schemas.example/rt2com", "a", m_Addr);
        }

        /// <summary>
        /// Reports ComError when the Bad bit is set, for example after a read error sets
        /// Bad|CommError. The stored value is passed to the converter by ref, and the converters
        /// below only read it.
        /// </summary>
        public override GetValueItem GetValue_ShouldBeCalledFromUpdateCallback(IConversionContext conversionContext, Type typeToConvertTo)
        {
            GetValueItem result = new GetValueItem();           
            result.ComError = (m_ValueFromDriver.Quality & ValueQuality.Bad) == ValueQuality.Bad;
            result.Timestamp = m_ValueFromDriver.Timestamp;

            ValueConverterDelegate converter;
            
            if (m_ConversionTable.TryGetValue(typeToConvertTo, out converter))
            {
                result.Value = converter(conversionContext, this, ref m_ValueFromDriver, out result.ValidValue);
            }
            else
            {
                result.ValidValue = false;                
                result.Value = null;
            }

            return result;
        }

        static object ConvertToDouble(IConversionContext conversionContext, SplcReadElement instance, ref VariableValue varValue, out bool validConversion)
        {
            validConversion = true;

            // A VT_Double value passes through as stored and a bool maps to 1.0 or 0.0. A string
            // goes through Double.Parse with the current culture, so "2.5" gives 2.5 in a culture
            // that uses a dot.
            switch (varValue.VarType)
            {
                case VariableType.VT_Double:
                    return varValue.Value;
                case VariableType.VT_Bool:
                    return ((bool)varValue.Value) == true ? (double)1.0 : (double)0.0;
                case VariableType.VT_Int64:
                    return (double)(Int64)varValue.Value;
                case VariableType.VT_String:
                    {
                        try
                        {
                            validConversion = true;
                            return Double.Parse(varValue.Value.ToString());
                        }
                        catch { }
                        break;
                    }
            }

            // Reached for any other variant type and for a string that fails to parse.
            validConversion = false;
            return null;
        }

        static object ConvertToBool(IConversionContext conversionContext, SplcReadElement instance, ref VariableValue varValue, out bool validConversion)
        {
            validConversion = true;

            switch (varValue.VarType)
            {
                case VariableType.VT_Bool:
                    return varValue.Value;
                case VariableType.VT_Double:
                    // Positive numbers give true, while 0 and negatives give false; for example,
                    // -1.0 gives false.
                    return (double)varValue.Value > 0;
                case VariableType.VT_Int64:
                    return (Int64)varValue.Value > 0;
                case VariableType.VT_String:
                    {
                        try
                        {
                            validConversion = true;
                            // Boolean.Parse accepts only "True" or "False" in any case, with
                            // surrounding white space allowed; any other text makes the value
                            // invalid.
                            return Boolean.Parse(varValue.Value.ToString());
                        }
                        catch { }
                        break;
                    }
            }

            validConversion = false;
            return null;
        }

        static object ConvertToInt64(IConversionContext conversionContext, SplcReadElement instance, ref VariableValue varValue, out bool validConversion)
        {
            validConversion = true;

            switch (varValue.VarType)
            {
                case VariableType.VT_Double:
                    // The cast truncates toward zero: 2.9 gives 2 and -2.9 gives -2.
                    return (Int64)((double)varValue.Value);
                case VariableType.VT_Bool:
                    return ((bool)varValue.Value) == true ? (Int64)1 : (Int64)0;
                case VariableType.VT_Int64:
                    return varValue.Value;
                case VariableType.VT_String:
                    {
                        try
                        {
                            validConversion = true;
                            return Int64.Parse(varValue.Value.ToString());
                        }
                        catch { }
                        break;
                    }
            }

            validConversion = false;
            return null;
        }

        static object ConvertToDateTime(IConversionContext conversionContext, SplcReadElement instance, ref VariableValue varValue, out bool validConversion)
        {
            validConversion = true;

            switch (varValue.VarType)
            {
                case VariableType.VT_DateTime:
                    return ((DateTime)varValue.Value);
                case VariableType.VT_String:
                    {
                        try
                        {
                            validConversion = true;
                            // Parsed with the current culture's date formats.
                            return DateTime.Parse(varValue.Value.ToString());
                        }
                        catch { }
                        break;
                    }
            }

            // Unlike the other converters, a failure here returns DateTime.MinValue, flagged as
            // invalid.
            validConversion = false;
            return DateTime.MinValue;
        }

        static object ConvertToTpg(IConversionContext conversionContext, SplcReadElement instance, ref VariableValue varValue, out bool validConversion)
        {
            // Only VT_TPG values convert; validConversion gets no default before the switch
            // because both paths assign it.
            switch (varValue.VarType)
            {
                case VariableType.VT_TPG:
                    {
                        validConversion = true;
                        return (BasicTpgValue)varValue.Value;
                    }
            }

            validConversion = false;
            return null;
        }

        static object ConvertToString(IConversionContext conversionContext, SplcReadElement instance, ref VariableValue varValue, out bool validConversion)
        {
            validConversion = true;

            switch (varValue.VarType)
            {
                // Numbers and bools use their default ToString, so a double follows the current
                // culture; for example, 2.5 may become "2,5".
                case VariableType.VT_Double:
                    return varValue.Value.ToString();
                case VariableType.VT_Bool:
                    return varValue.Value.ToString();
                case VariableType.VT_Int64:
                    return varValue.Value.ToString();
                case VariableType.VT_String:
                    return varValue.Value;
            }

            validConversion = false;

            return null;
        }

        static object ConvertToTimeSpan(IConversionContext conversionContext, SplcReadElement instance, ref VariableValue varValue, out bool validConversion)
        {
            validConversion = true;

            switch (varValue.VarType)
            {
                case VariableType.VT_Double:
                    // Numbers are taken as ticks of 100 ns, so 10000000 gives one second; a double
                    // is truncated to whole ticks first.
                    return TimeSpan.FromTicks((long)((double)varValue.Value));
                case VariableType.VT_Int64:
                    return TimeSpan.FromTicks((long)varValue.Value);
            }

            validConversion = false;

            return null;
        }

        /// <summary>
        /// Shared converter signature: it returns the converted object and sets validConversion.
        /// </summary>
        delegate object ValueConverterDelegate(IConversionContext conversionContext, SplcReadElement instance, ref VariableValue varValue, out bool validConversion);
    }
}
