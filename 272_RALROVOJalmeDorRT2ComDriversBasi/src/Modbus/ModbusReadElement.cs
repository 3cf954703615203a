/*
 * Exposes one Modbus read value to the rest of the system, converting the raw value stored by the
 * read group into the requested type. The raw value and its status live in m_ValueFromDriver,
 * which ModbusReadGroup and ModbusAsyncDriver update. The binary parsing parameters that decode
 * the value from a reply are persisted after the base element data.
 */
using System;
using System.Collections.Generic;

using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.JalmeDor.RT2Com.Shared;


namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.Modbus
{
    [SerializationGuid("F6B3CAA0-6322-4FC7-ACE3-CE8DD9915E09")]
    public class ModbusReadElement : ReadElement
    {
        /// <summary>
        /// Maps each supported target type to a Convert call; the table is built once in the static
        /// constructor.
        /// </summary>
        static private Dictionary<Type, Func<object, object>> m_ConversionTable;

        static ModbusReadElement()
        {
            m_ConversionTable = new Dictionary<Type, Func<object, object>>();
            m_ConversionTable[typeof(double)] = (o) => Convert.ToDouble(o);
            m_ConversionTable[typeof(long)] = (o) => Convert.ToInt64(o);
            m_ConversionTable[typeof(string)] = (o) => Convert.ToString(o);
            m_ConversionTable[typeof(bool)] = (o) => Convert.ToBoolean(o);
        }

        /// <summary>
        /// Written by the driver and the read group, and read here on request.
        /// </summary>
        internal VariableValue m_ValueFromDriver;
        internal IOBinaryParsingBaseParameters m_BinaryparsingParams;

        public IOBinaryParsingBaseParameters BinaryparsingParams
        {
            get => m_BinaryparsingParams;
            set => m_BinaryparsingParams = value;
        }

        public override GetValueItem GetValue_ShouldBeCalledFromUpdateCallback(
            IConversionContext conversionContext,
            Type typeToConvertTo)
        {
            GetValueItem i;

            // The error flag and the timestamp are passed on whether or not conversion succeeds.
            i.ComError = m_ValueFromDriver.CommError;
            i.Timestamp = m_ValueFromDriver.Timestamp;

            if (m_ConversionTable.TryGetValue(typeToConvertTo, out Func<object, object> cvt))
            {
                // possible exceptions: ArgumentNullException, InvalidCastException, OverflowException, FormatException
                try
                {
                    // Conversion exceptions, such as a non-numeric string or an out-of-range
                    // number, produce an invalid null value instead of propagating.
                    i.Value = cvt(m_ValueFromDriver.Value);
                    i.ValidValue = true;
                }
                catch
                {
                    i.ValidValue = false;
                    i.Value = null;
                }
            }
            else
            {
                // Target types without a table entry always yield an invalid value.
                i.ValidValue = false;
                i.Value = null;
            }

            return i;
        }

        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);

            m_BinaryparsingParams = reader.ReadObject<IOBinaryParsingBaseParameters>(
                "http://dev.jalmedor.eu/rt2com",
                "iobp");
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);

            writer.WriteObject(
                "http://dev.jalmedor.eu/rt2com",
                "iobp",
                m_BinaryparsingParams);
        }
    }
}
