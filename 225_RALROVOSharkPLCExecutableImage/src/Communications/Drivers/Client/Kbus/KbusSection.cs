using System;
using System.IO;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Kbus
{
    [Flags]
    public enum KbusGroupFlags 
    {
        None             = 0,
        AppendDiagnostics = 1
    }

    /// <summary>
    /// Defines an strategy to recognize between KBus terminals
    /// </summary>
    public enum KbusTerminalCompare
    {
        /// <summary>
        /// Only verify that both terminals are of the same type.
        /// </summary>
        OnlyType = 0,
        /// <summary>
        /// Check if device is the same type and variant.
        /// </summary>
        TypeVariant = 1,
        /// <summary>
        /// Check if device are of same type, variant and series.
        /// </summary>
        TypeVariantSeries = 2,
        /// <summary>
        /// No check of the terminals (368's default until the user opts in); a new value after the others,
        /// written and read as the byte of the others.
        /// </summary>
        DoNotValidate = 3
    }

    public class KbusSection : ClientDriverSection
    {
        /// <summary>
        /// Defaults to OnlyType when nothing is set.
        /// </summary>
        private KbusTerminalCompare m_TerminalValidationMethod = KbusTerminalCompare.OnlyType;
        public KbusTerminalCompare TerminalValidationMethod
        {
            get { return m_TerminalValidationMethod; }
            set { m_TerminalValidationMethod = value; }
        }
        /// <summary>
        /// syncMode only chooses the section marker, so sync and non-sync sections differ by marker
        /// alone.
        /// </summary>
        public KbusSection(SharkExecutableImage image, FqNameAndOffset commErrorVariable, FqNameAndOffset prioRefreshVariable, ulong sectionCustomDataLikeVersion,
            bool syncMode)
            : base(image, commErrorVariable, prioRefreshVariable, sectionCustomDataLikeVersion, syncMode ? global::RALROVO.SharkPLC.ExecutableImage.Kbus.Constants.Marker_Kbus_Sync : global::RALROVO.SharkPLC.ExecutableImage.Kbus.Constants.Marker_Kbus)
		{ }

        protected override void WriteContent(BinaryWriter bw, UidMapper uidMapper)
        {
            // The validation method byte is present only from custom-data version 3. ReadContent
            // checks the same version, so both sides agree on the layout.
            if (m_SectionCustomDataLikeVersion >= 3)
            {
                GenericBitConverter.WriteUInt8(Image.Endianness, (byte)m_TerminalValidationMethod, bw);
            }
            // The part info passes the custom-data version on to the devices, which use it to pick
            // their field layout.
            ImagePartSimpleInfo partInfo = new ImagePartSimpleInfo(m_SectionCustomDataLikeVersion, 0, (ulong)m_InfrastructureSubPartsVersion, false);
            // Devices are written before the base content. ReadContent reads them in the same
            // order, and reordering either side breaks parsing.
            WriteDevices(bw, partInfo);
            base.WriteContent(bw, uidMapper);
        }

        public override void ReadContent(BinaryReader br, uint sectionLength, bool strippedImage = false)
        {
            if (m_SectionCustomDataLikeVersion >= 3)
            {
                byte termValMeth = GenericBitConverter.ReadUInt8(Image.Endianness, br);
                m_TerminalValidationMethod = (KbusTerminalCompare)termValMeth;
            }
            ImagePartSimpleInfo partInfo = new ImagePartSimpleInfo(m_SectionCustomDataLikeVersion, 0, (ulong)m_InfrastructureSubPartsVersion, false);
            ReadDevices(br, partInfo);
            base.ReadContent(br, sectionLength, strippedImage);
        }

        public override DeviceAddress CreateDeviceAddress()
        {
            throw new NotImplementedException();
        }

        public override GroupAddress CreateGroupAddress(VariableGroup group)
        {
            throw new NotImplementedException();
        }

        public override VariableAddress CreateVariableAddress(VariableGroup group)
        {
            throw new NotImplementedException();
        }
    }
}
