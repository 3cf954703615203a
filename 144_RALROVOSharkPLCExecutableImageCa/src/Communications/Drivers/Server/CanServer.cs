// ReSharper disable once CheckNamespace
namespace RALROVO.SharkPLC.ExecutableImage.Can.Communications.Drivers.Server
{
    public class CanServer : ServerDriverSection
    {
        public CanServer(SharkExecutableImage image, ulong sectionCustomDataLikeVersion) : base(image, sectionCustomDataLikeVersion, 1145258318u)
        {                                         
        }

        /// <summary>
        /// Fixed at 2 for every section version.
        /// </summary>
        protected override uint GetInfrastructureSubPartVersion(ulong sectionVersion)
        {
            return 2;
        }

        /// <summary>
        /// Default device given to the base class: a FenteVoCan master (sending) with data length 0, module
        /// AIN, and both addresses 0.
        /// </summary>
        protected override ServerDeviceAddress CreateServerDeviceAddress()
        {
            return new CanDeviceAddress(Image, CanDeviceType.FenteVoCan, CanDeviceMode.Sending,0, new FenteVoCanAddressParameters(Image){Module = FenteVoCanAddressParameters.ModuleType.AIN,DestinationAddress = 0,SourceAddress = 0});
        }
    }
}
