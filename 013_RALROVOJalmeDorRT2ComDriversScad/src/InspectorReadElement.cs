/*
 * Read element that keeps the last InspectedValue the driver fetched and, on request, converts it
 * to double, long or bool. The driver assigns m_ValueFromDriver during polling and GetValue reads
 * it later, so the element reports the most recent successful lookup. Its address is stored as the
 * child object a after the base state.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.JalmeDor.RT2Com.Shared;
using System;
using System.Collections.Generic;
using RALROVO.SCADA.Shared.Runtime;

namespace RALROVO.JalmeDor.RT2Com.Drivers.ScadaInspector
{
    [SerializationGuid(0x56d05e10, 0xd4af, 0x4202, 0x9e, 0x2c, 0x21, 0x1f, 0x91, 0x04, 0xba, 0x40)]
    public class InspectorReadElement : ReadElement
    {
        /// <summary>
        /// Only these three target types are supported; for example, a stored int 5 requested as
        /// double converts to 5.0.
        /// </summary>
        private static readonly Dictionary<Type, Func<object, object>> m_ConversionTable = new()
        {
            [typeof(double)] = o => Convert.ToDouble(o),
            [typeof(long)] = o => Convert.ToInt64(o),
            [typeof(bool)] = o => Convert.ToBoolean(o),
        };
        
        /// <summary>
        /// Internal so the driver can assign it directly; it stays at its default until the first
        /// successful lookup.
        /// </summary>
        internal InspectedValue m_ValueFromDriver;
        private InspectorElementAddr m_Addr;

        public InspectorElementAddr Addr
        {
            get => m_Addr;
            set => m_Addr = value;
        }

        public InspectorReadElement()
        {
        }

        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            m_Addr = reader.ReadObject<InspectorElementAddr>("http://dev.jalmedor.eu/rt2com", "a");
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            writer.WriteObject("http://dev.jalmedor.eu/rt2com", "a", m_Addr);
        }

        public override GetValueItem GetValue_ShouldBeCalledFromUpdateCallback(IConversionContext conversionContext,
            Type typeToConvertTo)
        {
            GetValueItem result;
            // ComError is false on every path; failures show up only as ValidValue false.
            result.ComError = false;
            // The timestamp is copied even when the conversion fails.
            result.Timestamp = m_ValueFromDriver.Timestamp;

            if (m_ConversionTable.TryGetValue(typeToConvertTo, out var conversionDelegate))
            {
                try
                {
                    // Exceptions thrown by Convert for a value that cannot become the requested
                    // type are caught below and give an invalid result with a null value.
                    result.Value = conversionDelegate(m_ValueFromDriver.Value);
                    result.ValidValue = true;
                }
                catch
                {
                    result.ValidValue = false;
                    result.Value = null;
                }
            }
            else
            {
                // A requested type outside the table, such as string or int, is reported as
                // invalid.
                result.ValidValue = false;
                result.Value = null;
            }

            return result;
        }
    }
}
