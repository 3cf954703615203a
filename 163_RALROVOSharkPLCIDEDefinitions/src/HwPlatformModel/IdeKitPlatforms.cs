using System.ComponentModel.Composition;
using System.Reflection;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

using SscpPlatformId = RALROVO.Drivers.SscpParser.PlatformId;

namespace RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel
{
    /// <summary>
    /// MEF discovers each platform through its Export attribute. The numeric ids 0 to 5 differ per
    /// platform. The two Raspberry Pi platforms share runtime and version keys, and so do the two
    /// Oblerio platforms.
    /// </summary>
    public static class IdekitPlatforms
    {
        private const string RaspberryRTKey  = "sharkrt.rpi.sh";
        private const string RaspberryVersionkey = "rt.rpi";
        private const string OblerioRTKey = "sharkrt.oblerio.sh";
        private const string OblerioVersionkey = "rt.oblerio";
        private const string PowerCardHwPrototypeName = "KBUS.Oblerio_Kontakttechnik.750-8x0x.1.v1_1";
        /// <summary>
        /// This value is written into the power card's bus position property when the card is
        /// added.
        /// </summary>
        private const ushort PowerCardDefaultPosition = 1;

        /// <summary>
        /// Windows and Linux pass an empty runtime resource name, unlike the Raspberry Pi and Oblerio
        /// platforms.
        /// </summary>
        [Export(typeof(IControllerPlatform))] public static readonly IControllerPlatform WindowsPlatform          = new ResourcePlatform(SscpPlatformId.Legacy, 5, "config.param.Winruntime", "" , "windows", "windows", Assembly.GetExecutingAssembly());
        [Export(typeof(IControllerPlatform))] public static            IControllerPlatform LinuxPlatform            = new ResourcePlatform(SscpPlatformId.Legacy, 0, "config.param.Shark", "" , "linux", "linux", Assembly.GetExecutingAssembly());
        [Export(typeof(IControllerPlatform))] public static            IControllerPlatform RaspberryPi_3_B_Plus_Platform = new ResourcePlatform(SscpPlatformId.Legacy, 1, "config.param.Shark", RaspberryRTKey, "raspberryPi_3B_Plus", RaspberryVersionkey, Assembly.GetExecutingAssembly());
        [Export(typeof(IControllerPlatform))] public static            IControllerPlatform RaspberryPi_4_Platform        = new ResourcePlatform(SscpPlatformId.Legacy, 2, "config.param.Shark", RaspberryRTKey, "raspberryPi_4B", RaspberryVersionkey, Assembly.GetExecutingAssembly());
        /// <summary>
        /// Oblerio platforms use WplcPlatform for firmware text and the Wplc configuration type, whose
        /// defaults come from WplcRuntimeConfigurationProperties.
        /// </summary>
        [Export(typeof(IControllerPlatform))] public static            IControllerPlatform Oblerio_750_8101_Platform        = new WplcPlatform(SscpPlatformId.Legacy,  3, WplcRuntimeConfigurationProperties.WplcRuntimeParametersTypeKey, OblerioRTKey, "oblerio750_8101", OblerioVersionkey, Assembly.GetExecutingAssembly());
        /// <summary>
        /// Keep both Oblerio platforms declared above the power card prototype. Static initializers
        /// run in textual order, so moving them below would hand it null platforms.
        /// </summary>
        [Export(typeof(IControllerPlatform))] public static            IControllerPlatform Oblerio_750_8102_Platform        = new WplcPlatform(SscpPlatformId.Legacy,  4, WplcRuntimeConfigurationProperties.WplcRuntimeParametersTypeKey, OblerioRTKey, "oblerio750_8102", OblerioVersionkey, Assembly.GetExecutingAssembly());

        // KBUS.Oblerio_Kontakttechnik.750-8x0x.1.v1_1
        [Export(typeof(IControllerPrototype))] private static IControllerPrototype m_Oblerio_AutoPowerCardPrototype 
            = new KbusAutoDevicePrototype(
                PowerCardHwPrototypeName, 
                PowerCardDefaultPosition, 
                new[] { PowerCardHwPrototypeName },
                new[] { Oblerio_750_8101_Platform, Oblerio_750_8102_Platform }
        );
    }
}
