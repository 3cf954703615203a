/*
 * Describes one Modbus read request and decodes its reply into the group's elements. The driver
 * sends TelegramBase as the request. It then hands the reply buffer to SetValues, which lets each
 * element's parsing parameters extract that element's own value.
 */
using System;

using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Serialization;

using RALROVO.JalmeDor.RT2Com.Shared;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.Modbus
{
    [SerializationGuid("819F2FB0-77A9-42A5-8DDB-A242D5AC5F5D")]
    public class ModbusReadGroup : ReadGroup<ModbusReadElement>
    {
        /// <summary>
        /// Function code, starting address and quantity of the request; since this is a struct, the
        /// property returns a copy.
        /// </summary>
        private ModbusTelegramBase m_TelegramBase;

        #region Properties

        public ModbusTelegramBase TelegramBase
        {
            get => m_TelegramBase;
            set => m_TelegramBase = value;
        }
        #endregion // properties

        #region Constructor(s)

        public ModbusReadGroup()
            : base()
        {
        }

        public ModbusReadGroup(TimeSpan updatePeriod)
            : base(updatePeriod)
        {
        }

        #endregion Constructor(s)

        #region Conversion from buffer

        /// <summary>
        /// startOffset is the first data byte and maxOffset the end of the received bytes; each
        /// element is parsed on its own, so one failure does not stop the others.
        /// </summary>
        internal void SetValues(byte[] buffer, int startOffset, int maxOffset)
        {
            object value;
            for (int i = 0; i < m_ReadElements.Length; ++i)
            {
                if (m_ReadElements[i].m_BinaryparsingParams.TryGetValue(buffer, startOffset, maxOffset, out value))
                {
                    m_ReadElements[i].m_ValueFromDriver.CommError = false;
                    // Each element decoded from the same reply gets its own DateTime.UtcNow stamp.
                    m_ReadElements[i].m_ValueFromDriver.Timestamp = DateTime.UtcNow;
                    m_ReadElements[i].m_ValueFromDriver.Value = value;
                }
                else
                {
                    // On failure only the error flag is set, so the last good value and its
                    // timestamp stay.
                    m_ReadElements[i].m_ValueFromDriver.CommError = true;
                }
            }
        }

        #endregion // Conversion from buffer

        #region Element configuration

        public override void ReadFrom(IReader reader)
        {
            // Telegram parameters come before the base data, both here and in WriteTo.
            m_TelegramBase = reader.ReadObject<ModbusTelegramBase>("http://dev.jalmedor.eu/rt2com", "p");
            base.ReadFrom(reader);
        }

        public override void WriteTo(IWriter writer)
        {
            writer.WriteObject("http://dev.jalmedor.eu/rt2com", "p", m_TelegramBase);
            base.WriteTo(writer);
        }

        #endregion // Element configuration
    }
}
