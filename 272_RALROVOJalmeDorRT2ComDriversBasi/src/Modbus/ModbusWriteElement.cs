/*
 * Configures one Modbus write target: the request parameters and the binary parsing parameters
 * that ModbusParser.CreateWriteTelegram uses to encode a value. Both properties are write-only,
 * and the parser reads the internal fields directly.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.JalmeDor.RT2Com.Shared;


namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.Modbus
{
    [SerializationGuid("FC965221-B965-45C9-ACDA-0808B4D19C5D")]
    public class ModbusWriteElement : WriteElement
    {
        internal ModbusTelegramBase m_TelegramBase;
        public IOBinaryParsingBaseParameters BinaryparsingParams { set => m_BinaryparsingParams = value; }
        public ModbusTelegramBase TelegramBase { set => m_TelegramBase = value; }

        internal IOBinaryParsingBaseParameters m_BinaryparsingParams;

        public override void ReadFrom(IReader reader)
        {
            // The request parameters are read before the parsing parameters, matching the order in
            // WriteTo.
            m_TelegramBase = reader.ReadObject<ModbusTelegramBase>("http://dev.jalmedor.eu/rt2com", "p");
            m_BinaryparsingParams = reader.ReadObject<IOBinaryParsingBaseParameters>("http://dev.jalmedor.eu/rt2com", "iobp");
        }

        public override void WriteTo(IWriter writer)
        {
            writer.WriteObject("http://dev.jalmedor.eu/rt2com", "p", m_TelegramBase);
            writer.WriteObject("http://dev.jalmedor.eu/rt2com", "iobp", m_BinaryparsingParams);
        }
    }
}
