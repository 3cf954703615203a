/*
 * Variant of the PlatformIO driver section that passes the base the same section constant as
 * PlatformIOSection. It keeps no device dictionary of its own and instead writes and reads devices
 * through WriteDevices and ReadDevices. It makes PlatformIOGroupAddressV5p group addresses.
 */
using System.IO;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.PlatformIO
{
    /////////////////////////////////////////////////////////////////////////////
    //
    //
    public class PlatformIOSectionV5p : ClientDriverSection
    {
        ////////////////////////////constructors///////////////////////////////
        //
        //
        public PlatformIOSectionV5p(SharkExecutableImage image, string commErrorVariableFqName, string prioRefreshVariableFqName, ulong sectionCustomDataLikeVersion)
            : base(image, commErrorVariableFqName, prioRefreshVariableFqName, sectionCustomDataLikeVersion, 1146112335u)
        {
        }


        /////////////////////////////////////////////////////////////////////
        //
        //
        protected override void WriteContent(BinaryWriter bw, UidMapper uidMapper)
        {
            // The part info is built from the same arguments here and in ReadContent, so write and
            // read see the same version information.
            ImagePartSimpleInfo snapshotInfo = new ImagePartSimpleInfo(m_SectionCustomDataLikeVersion, 0u, m_InfrastructureSubPartsVersion, false);
            // Devices are written before the base content, and ReadContent reads them from the
            // same position.
            WriteDevices(bw, snapshotInfo);

            base.WriteContent(bw, uidMapper);
        }


        /////////////////////////////////////////////////////////////////////
        //
        //
        public override void ReadContent(BinaryReader br, uint sectionLength, bool strippedImage = false)
        {
            ImagePartSimpleInfo snapshotInfo = new ImagePartSimpleInfo(m_SectionCustomDataLikeVersion, 0u, m_InfrastructureSubPartsVersion, false);
            ReadDevices(br, snapshotInfo);

            base.ReadContent(br, sectionLength, strippedImage);
        }

        // The addresses the base section's reader makes for its devices, groups and variables (the hardware
        // module 404 writes this section); their fields are read into them
        public override DeviceAddress CreateDeviceAddress() => new PlatformIODeviceAddress(this);

        /// <summary>
        /// Only the group address type differs from PlatformIOSection's factories; the device and
        /// variable addresses are the same classes.
        /// </summary>
        public override GroupAddress CreateGroupAddress(VariableGroup group) => new PlatformIOGroupAddressV5p(group, 0, false, 0);

        public override VariableAddress CreateVariableAddress(VariableGroup group) => new PlatformIOVariableAddress(group, FqNameAndOffset.Empty, null, default, 0, new byte[0]);
    }
}
