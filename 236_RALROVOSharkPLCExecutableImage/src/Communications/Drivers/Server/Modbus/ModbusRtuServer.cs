/*
 * Declares the Modbus RTU server section with its own marker and with Modbus device addresses.
 * Everything else comes from the base server driver section.
 */
namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Modbus
{
    public class ModbusRtuServer : ServerDriverSection
    {
        public ModbusRtuServer(SharkExecutableImage image, ulong sectionCustomDataLikeVersion)
            : base(image, sectionCustomDataLikeVersion, 0x4D4F_9452)
        {
        }

        /// <summary>
        /// Section versions 1 to 4 map to infrastructure sub-part version 1. Version 5 and any
        /// other value, including 0, map to 4.
        /// </summary>
        protected override uint GetInfrastructureSubPartVersion(ulong sectionVersion)
        {
            switch (sectionVersion)
            {
                case 1:
                case 2:
                case 3:
                case 4:
                    return 1;
                case 5:
                    return 4;
            }
            return 4;
        }

        protected override ServerDeviceAddress CreateServerDeviceAddress()
        {
            return new ModbusDeviceAddress(Image, 0);
        }
    }
}
