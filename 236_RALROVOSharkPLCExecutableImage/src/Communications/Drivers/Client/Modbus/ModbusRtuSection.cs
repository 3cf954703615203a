using System;
using System.IO;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Modbus
{
    /// <summary>
    /// Written from its caller (424's Modbus client deploy, one section per serial channel): the Modbus RTU
    /// master of a serial line, its timing, slave devices and variable groups; the channel's primary and passive
    /// telegram-timeout attribute variables are its own. Only the writing is implemented, as in the other client
    /// sections here; layout (chosen here): the two timeout variables' UIDs (uint.MaxValue when the channel has
    /// none), the telegram duration, the commissioning telegram duration and the pause between telegrams in whole
    /// milliseconds (UInt32 each), a flag byte (bit 0 multidrop/integration mode, bit 1 sync mode, bit 2 address 0 as
    /// broadcast), the devices (WriteDevices), then the client driver content.
    /// </summary>
    public class ModbusRtuSection : ModbusSection
    {
        private readonly FqNameAndOffset m_PrimaryDataTimeoutVariable;
        private readonly FqNameAndOffset m_PassiveDataTimeoutVariable;
        private readonly TimeSpan m_MaxTelegramDuration;
        private readonly TimeSpan m_MaxTelegramDurationCommissioning;
        private readonly TimeSpan m_PauseBetweenTelegrams;
        private readonly bool m_MultidropMode;
        private readonly bool m_SyncMode;

        public bool ZeroAddressIsBroadcast { get; set; }

        public ModbusRtuSection(SharkExecutableImage image, FqNameAndOffset primaryDataTimeoutVariable, FqNameAndOffset passiveDataTimeoutVariable,
            ulong sectionCustomDataLikeVersion, TimeSpan maxTelegramDuration, TimeSpan maxTelegramDurationCommissioning,
            TimeSpan pauseBetweenTelegrams, bool multidropMode, bool syncMode)
            : base(image, FqNameAndOffset.Empty, FqNameAndOffset.Empty, sectionCustomDataLikeVersion, SharkExecutableImage.Marker_ModbusRtu)
        {
            m_PrimaryDataTimeoutVariable = primaryDataTimeoutVariable;
            m_PassiveDataTimeoutVariable = passiveDataTimeoutVariable;
            m_MaxTelegramDuration = maxTelegramDuration;
            m_MaxTelegramDurationCommissioning = maxTelegramDurationCommissioning;
            m_PauseBetweenTelegrams = pauseBetweenTelegrams;
            m_MultidropMode = multidropMode;
            m_SyncMode = syncMode;
        }

        protected override void WriteDriverFields(BinaryWriter bw, UidMapper uidMapper)
        {
            GenericBitConverter.WriteUInt32(Image.Endianness, uidMapper.GetUidByFqName(m_PrimaryDataTimeoutVariable.VariableFqName, uint.MaxValue), bw);
            GenericBitConverter.WriteUInt32(Image.Endianness, uidMapper.GetUidByFqName(m_PassiveDataTimeoutVariable.VariableFqName, uint.MaxValue), bw);
            GenericBitConverter.WriteUInt32(Image.Endianness, (uint)m_MaxTelegramDuration.TotalMilliseconds, bw);
            GenericBitConverter.WriteUInt32(Image.Endianness, (uint)m_MaxTelegramDurationCommissioning.TotalMilliseconds, bw);
            GenericBitConverter.WriteUInt32(Image.Endianness, (uint)m_PauseBetweenTelegrams.TotalMilliseconds, bw);
            GenericBitConverter.WriteUInt8(Image.Endianness,
                (byte)((m_MultidropMode ? 1 : 0) | (m_SyncMode ? 2 : 0) | (ZeroAddressIsBroadcast ? 4 : 0)), bw);
        }
    }
}
