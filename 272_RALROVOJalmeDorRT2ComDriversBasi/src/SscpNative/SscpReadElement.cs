/*
 * Holds one configured SSCP read point: its SscpElementAddr, persisted as child object a after the
 * base fields, and the latest raw value stored in m_ValueFromDriver.
 * SscpReadGroupSegment.UpdateElements and SscpReadGroup.UpdateRTCTimeElement write that value.
 * GetValue_ShouldBeCalledFromUpdateCallback later reads it and converts it to the requested .NET
 * type. Conversion goes through a static table, filled once in the static constructor, that maps
 * each supported target type to a converter. Each converter reports through an out flag whether
 * the raw value's type could be turned into the target.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Drivers.SscpParser;
using RALROVO.JalmeDor.RT2Com.Shared;
using System;
using System.Collections.Generic;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.SscpNative
{
    [SerializationGuid("62765C17-7D7F-4F1A-AA5D-4524FD750906")]
    public class SscpReadElement : ReadElement
    {
        /// <summary>
        /// Internal so the segment and group in this namespace can write it directly. Because it is
        /// a struct field, it is changed in place rather than through a copy.
        /// </summary>
        internal VariableValue m_ValueFromDriver;
        private SscpElementAddr m_Addr;

        public SscpElementAddr Addr
        {
            get { return m_Addr; }
            set { m_Addr = value; }
        }

        public SscpReadElement()
        {
            
        }

        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            m_Addr = reader.ReadObject<SscpElementAddr>("http://schemas.vendor.example/rt2com", "a");
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            writer.WriteObject("http://schemas.vendor.example/rt2com", "a", m_Addr);
        }

        /// <summary>
        /// CommError and Timestamp are copied even when no converter exists. An unsupported target
        /// type therefore yields ValidValue false and a null Value, but still the last error flag
        /// and timestamp.
        /// </summary>
        public override GetValueItem GetValue_ShouldBeCalledFromUpdateCallback(IConversionContext conversionContext, Type typeToConvertTo)
        {
            GetValueItem valueItem = new GetValueItem();
            valueItem.ComError = m_ValueFromDriver.CommError;
            valueItem.Timestamp = m_ValueFromDriver.Timestamp;
            ValueConverterDelegate converter;
            if (m_ConversionTable.TryGetValue(typeToConvertTo, out converter))
            {
                // The stored value is passed by ref, so the converter reads the struct field
                // itself rather than a copy.
                valueItem.Value = converter(conversionContext, this, ref m_ValueFromDriver, out valueItem.ValidValue);
            }
            else
            {
                valueItem.ValidValue = false;
                valueItem.Value = null;
            }
            return valueItem;
        }



        /// <summary>
        /// Accepts long, double, bool, DateTime and TimeSpan; bool maps to 1 or 0, and DateTime and
        /// TimeSpan become their tick counts as a double. Any other type, such as a string or a TPG
        /// value, falls through to the invalid result, which overwrites the earlier true flag.
        /// </summary>
        private static object ConvertToDouble(IConversionContext conversionContext, SscpReadElement instance, ref VariableValue varValue, out bool validConversion)
        {
            if (varValue.Value != null)
            {
                validConversion = true;
                if (varValue.Value.GetType() == typeof(long))
                {
                    return (double)(long)varValue.Value;
                }
                else if (varValue.Value.GetType() == typeof(double))
                {
                    return varValue.Value;
                }
                else if (varValue.Value.GetType() == typeof(bool))
                {
                    return (double)(((bool)varValue.Value) ? 1 : 0);
                }
                else if (varValue.Value.GetType() == typeof(DateTime))
                {
                    return (double)((DateTime)varValue.Value).Ticks;
                }
                else if (varValue.Value.GetType() == typeof(TimeSpan))
                {
                    return (double)((TimeSpan)varValue.Value).Ticks;
                }
            }
            validConversion = false;
            return null;
        }


        /// <summary>
        /// A double is cast, so its fraction is dropped toward zero: 2.9 gives 2 and -2.9 gives -2.
        /// DateTime and TimeSpan become their ticks.
        /// </summary>
        private static object ConvertToInt64(IConversionContext conversionContext, SscpReadElement instance, ref VariableValue varValue, out bool validConversion)
        {
            if (varValue.Value != null)
            {
                validConversion = true;
                if (varValue.Value.GetType() == typeof(long))
                {
                    return varValue.Value;
                }
                else if (varValue.Value.GetType() == typeof(double))
                {
                    return (long)(double)varValue.Value;
                }
                else if (varValue.Value.GetType() == typeof(bool))
                {
                    return (long)(((bool)varValue.Value) ? 1 : 0);
                }
                else if (varValue.Value.GetType() == typeof(DateTime))
                {
                    return ((DateTime)varValue.Value).Ticks;
                }
                else if (varValue.Value.GetType() == typeof(TimeSpan))
                {
                    return ((TimeSpan)varValue.Value).Ticks;
                }
            }
            validConversion = false;
            return null;
        }


        /// <summary>
        /// A long is true when non-zero. A double is true only when its magnitude is at least
        /// 1e-06, so 0.0000005 reads as false. DateTime, TimeSpan and other types are reported
        /// invalid.
        /// </summary>
        private static object ConvertToBool(IConversionContext conversionContext, SscpReadElement instance, ref VariableValue varValue, out bool validConversion)
        {
            if (varValue.Value != null)
            {
                validConversion = true;
                if (varValue.Value.GetType() == typeof(bool))
                {
                    return (bool)varValue.Value;
                }
                else if (varValue.Value.GetType() == typeof(long))
                {
                    return ((long)varValue.Value) != 0 ? true : false;
                }
                else if (varValue.Value.GetType() == typeof(double))
                {
                    return Math.Abs((double)varValue.Value) >= 1e-06;
                }
            }
            validConversion = false;
            return null;
        }


        /// <summary>
        /// Only a DateTime is accepted. SpecifyKind marks it as UTC without shifting its clock
        /// value.
        /// </summary>
        private static object ConvertToDateTime(IConversionContext conversionContext, SscpReadElement instance, ref VariableValue varValue, out bool validConversion)
        {
            if (varValue.Value != null && varValue.Value is DateTime)
            {
                validConversion = true;
                return DateTime.SpecifyKind((DateTime)varValue.Value, DateTimeKind.Utc);
            }
            validConversion = false;
            return null;
        }

        /// <summary>
        /// Passes a parsed TPG value through unchanged; any other type is invalid.
        /// </summary>
        private static object ConvertToBasicTpg(IConversionContext conversionContext, SscpReadElement instance, ref VariableValue varValue, out bool validConversion)
        {
            if (varValue.Value != null && varValue.Value is BasicTpgValue)
            {
                validConversion = true;
                return (BasicTpgValue)varValue.Value;
            }
            validConversion = false;
            return null;
        }     
        
        private static object ConvertToAlarmPoint(IConversionContext conversionContext, SscpReadElement instance, ref VariableValue varValue, out bool validConversion)
        {
            if (varValue.Value != null && varValue.Value is AlarmPointValue)
            {
                validConversion = true;
                return (AlarmPointValue)varValue.Value;
            }
            validConversion = false;
            return null;
        }
        
        

        /// <summary>
        /// Strings are returned as they are; no other type is turned into text here.
        /// </summary>
        private static object ConvertToString(IConversionContext conversionContext, SscpReadElement instance, ref VariableValue varValue, out bool validConversion)
        {
            if (varValue.Value != null && varValue.Value is string)
            {
                validConversion = true;
                return (string)varValue.Value;
            }
            validConversion = false;
            return null;
        }

        /// <summary>
        /// A long or double is read as ticks, the double truncated first. A DateTime gives the span
        /// of its ticks counted from DateTime.MinValue.
        /// </summary>
        private static object ConvertToTimeSpan(IConversionContext conversionContext, SscpReadElement instance, ref VariableValue varValue, out bool validConversion)
        {
            if (varValue.Value != null)
            {
                validConversion = true;
                if (varValue.Value.GetType() == typeof(TimeSpan))
                {
                    return (TimeSpan)varValue.Value;
                }
                else if (varValue.Value.GetType() == typeof(long))
                {
                    return TimeSpan.FromTicks((long)varValue.Value);
                }
                else if (varValue.Value.GetType() == typeof(double))
                {
                    return TimeSpan.FromTicks((long)(double)varValue.Value);
                }
                else if (varValue.Value.GetType() == typeof(DateTime))
                {
                    return TimeSpan.FromTicks(((DateTime)varValue.Value).Ticks);
                }
            }
            validConversion = false;
            return null;
        }


        private delegate object ValueConverterDelegate(IConversionContext conversionContext, SscpReadElement instance, ref VariableValue varValue, out bool validConversion);

        private static readonly Dictionary<Type, ValueConverterDelegate> m_ConversionTable;
        
        /// <summary>
        /// Keys are exact types, so a request for int or float finds no converter and GetValue
        /// reports an invalid value.
        /// </summary>
        static SscpReadElement()
        {
            m_ConversionTable = new Dictionary<Type, ValueConverterDelegate>();
            m_ConversionTable[typeof(bool)] = new ValueConverterDelegate(ConvertToBool);
            m_ConversionTable[typeof(long)] = new ValueConverterDelegate(ConvertToInt64);
            m_ConversionTable[typeof(double)] = new ValueConverterDelegate(ConvertToDouble);
            m_ConversionTable[typeof(DateTime)] = new ValueConverterDelegate(ConvertToDateTime);
            m_ConversionTable[typeof(string)] = new ValueConverterDelegate(ConvertToString);
            m_ConversionTable[typeof(BasicTpgValue)] = new ValueConverterDelegate(ConvertToBasicTpg);
            m_ConversionTable[typeof(TimeSpan)] = new ValueConverterDelegate(ConvertToTimeSpan);
            m_ConversionTable[typeof(AlarmPointValue)] = new ValueConverterDelegate(ConvertToAlarmPoint);
        }
    }
}
