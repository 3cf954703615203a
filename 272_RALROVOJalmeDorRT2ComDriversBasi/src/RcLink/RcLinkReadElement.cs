/*
 * Exposes one RcLink data point value, converting the raw value in m_ValueFromDriver into the type
 * a caller requests. A static table maps each supported target type to a converter. Every
 * converter checks the raw value's runtime type, returns the converted value and reports through
 * an out flag whether it succeeded. Only long, double, bool, DateTime and BasicTpgValue raw values
 * are recognised, each by some of the converters. The element's address and value offset are
 * persisted as its configuration.
 */
using System;
using System.Collections.Generic;

using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Serialization;

using RALROVO.JalmeDor.RT2Com.Shared;


namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.RcLink
{
    [SerializationGuid("4096EEEF-CD7E-4B83-8795-3EF55371E50D")]
    public class RcLinkReadElement : ReadElement
    {
        #region Class static members

        /// <summary>
        /// Converter signature: the raw value is passed by reference, so the struct is not copied,
        /// and validConversion tells whether the returned object is meaningful.
        /// </summary>
        private delegate object ValueConverterDelegate(
            IConversionContext conversionContext,
            RcLinkReadElement instance,
            ref VariableValue varValue,
            out bool validConversion);
        /// <summary>
        /// Filled once by the static constructor and only read afterwards.
        /// </summary>
        private static readonly Dictionary<Type, ValueConverterDelegate> m_ConversionTable;

        static RcLinkReadElement()
        {
            m_ConversionTable = new Dictionary<Type, ValueConverterDelegate>();
            m_ConversionTable[typeof(double)] = ConvertToDouble;
            m_ConversionTable[typeof(bool)] = ConvertToBool;
            m_ConversionTable[typeof(long)] = ConvertToInt64;
            m_ConversionTable[typeof(DateTime)] = ConvertToDateTime;
            m_ConversionTable[typeof(BasicTpgValue)] = ConvertToBasicTpg;
        }

        #endregion // Class static members

        #region Instance data members

        /// <summary>
        /// Raw value, error flag and timestamp as delivered by the driver.
        /// </summary>
        internal VariableValue m_ValueFromDriver;
        private RcLinkElementAddr m_Addr;
        /// <summary>
        /// Persisted as "vOff", with a default of 0.
        /// </summary>
        private int m_ValueOffset;

        #endregion // Instance data members
        #region Reading/writing of element configuration

        public RcLinkElementAddr Addr
        {
            get => m_Addr;
            set => m_Addr = value;
        }
        public int ValueOffset
        {
            get => m_ValueOffset;
            set => m_ValueOffset = value;
        }

        public RcLinkReadElement()
        {
        }

        public override void ReadFrom(IReader reader)
        {
            // The address is read as a nested object and the offset as an attribute, in the same
            // order WriteTo writes them.
            m_Addr = reader.ReadObject<RcLinkElementAddr>("http://dev.jalmedor.eu/rt2com", "a");
            m_ValueOffset = reader.ReadValueAsAttribute<int>("http://dev.jalmedor.eu/rt2com", "vOff", 0);
        }

        public override void WriteTo(IWriter writer)
        {
            writer.WriteObject("http://dev.jalmedor.eu/rt2com", "a", m_Addr);
            writer.WriteValueAsAttribute<int>("http://dev.jalmedor.eu/rt2com", "vOff", m_ValueOffset);
        }

        #endregion // Reading/writing of element configuration

        #region Communication with driver and data conversion

        public override GetValueItem GetValue_ShouldBeCalledFromUpdateCallback(
            IConversionContext conversionContext,
            Type typeToConvertTo)
        {
            GetValueItem result;

            // The error flag and the timestamp pass through unchanged, whatever the conversion
            // result.
            result.ComError = m_ValueFromDriver.CommError;
            result.Timestamp = m_ValueFromDriver.Timestamp;

            // The converter writes the validity flag straight into the result; target types
            // without an entry give an invalid null value.
            if (m_ConversionTable.TryGetValue(typeToConvertTo, out ValueConverterDelegate cvt))
                result.Value = cvt(conversionContext, this, ref m_ValueFromDriver, out result.ValidValue);
            else
            {
                result.ValidValue = false;
                result.Value = null;
            }

            return result;
        }

        private static object ConvertToDouble(
            IConversionContext conversionContext,
            RcLinkReadElement instance,
            ref VariableValue varValue,
            out bool validConversion)
        {
            // Null or an unrecognised runtime type falls through to an invalid result; the checks
            // are for exact types, so e.g. an int raw value is not accepted.
            if (varValue.Value != null)
            {
                validConversion = true;

                if (varValue.Value.GetType() == typeof(long))
                    return (double)(long)varValue.Value;
                if (varValue.Value.GetType() == typeof(double))
                    return (double)varValue.Value;
                // A bool maps to 1.0 or 0.0.
                if (varValue.Value.GetType() == typeof(bool))
                    return ((bool)varValue.Value) ? 1.0 : 0.0;
            }

            validConversion = false;
            return null;
        }

        private static object ConvertToInt64(
            IConversionContext conversionContext,
            RcLinkReadElement instance,
            ref VariableValue varValue,
            out bool validConversion)
        {
            if (varValue.Value != null)
            {
                validConversion = true;

                if (varValue.Value.GetType() == typeof(long))
                    return (long)varValue.Value;
                // The cast truncates toward zero, e.g. 2.9 gives 2 and -2.9 gives -2.
                if (varValue.Value.GetType() == typeof(double))
                    return (long)(double)varValue.Value;
                if (varValue.Value.GetType() == typeof(bool))
                    return ((bool)varValue.Value) ? 1L : 0L;
            }

            validConversion = false;
            return null;
        }

        private static object ConvertToBool(
            IConversionContext conversionContext,
            RcLinkReadElement instance,
            ref VariableValue varValue,
            out bool validConversion)
        {
            if (varValue.Value != null)
            {
                validConversion = true;

                if (varValue.Value.GetType() == typeof(bool))
                    return (bool)varValue.Value;
                if (varValue.Value.GetType() == typeof(long))
                    return ((long)varValue.Value != 0L) ? true : false;
                // Doubles within 1E-6 of zero count as false, e.g. 0.0000005 gives false and 0.001
                // gives true.
                if (varValue.Value.GetType() == typeof(double))
                    return (Math.Abs((double)varValue.Value) < (1E-6)) ? false : true;
            }

            validConversion = false;
            return null;
        }

        private static object ConvertToDateTime(
            IConversionContext conversionContext,
            RcLinkReadElement instance,
            ref VariableValue varValue,
            out bool validConversion)
        {
            if ((varValue.Value != null) &&
                (varValue.Value is DateTime))
            {
                validConversion = true;
                // SpecifyKind keeps the ticks and only labels the value as UTC, so a stored local
                // time is not shifted.
                return DateTime.SpecifyKind((DateTime)varValue.Value, DateTimeKind.Utc);
            }

            validConversion = false;
            return null;
        }

        private static object ConvertToBasicTpg(
            IConversionContext conversionContext,
            RcLinkReadElement instance,
            ref VariableValue varValue,
            out bool validConversion)
        {
            // Only a raw value that is already a BasicTpgValue is accepted, and it is passed on
            // without conversion.
            if ((varValue.Value != null) &&
                (varValue.Value is BasicTpgValue))
            {
                validConversion = true;
                return (BasicTpgValue)varValue.Value;
            }

            validConversion = false;
            return null;
        }

        private static object ConvertToString(
            IConversionContext conversionContext,
            RcLinkReadElement instance,
            ref VariableValue varValue,
            out bool validConversion)
        {
            if ((varValue.Value != null) &&
                (varValue.Value is string))
            {
                validConversion = true;
                return (string)varValue.Value;
            }

            validConversion = false;
            return null;
        }

        #endregion // Communication with driver and data conversion
    }
}
