/*
 * Declares the controller platforms as static ResourcePlatform fields and exports each one through
 * MEF as IControllerPlatform, so a composition container that scans this assembly collects them
 * with no central list. Every entry passes PlatformId.SSCP_1_0_BASE, a numeric value that differs
 * for each field in this class, a parameters type key, an image file name, a platform name, a
 * family string and the assembly that holds this class. The keys "config.param.mk" and
 * "config.param.mk2eth" are the keys MkControllerConfigurationProperties declares its overrides
 * under. ControllerPrototypesMkPlatform and the parameter tasks read some of these fields
 * directly.
 */
using System.ComponentModel.Composition;
using System.Reflection;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel
{
    /// <summary>
    /// To add a platform, add another static field with the Export attribute. No method here
    /// registers or lists the entries.
    /// </summary>
    public static class Platforms
    {
        /// <summary>
        /// Only the D-MAXI-90 Linux entry uses this constant. Every other entry writes its image
        /// name as a literal.
        /// </summary>
        private const string ImxRtImageFilename = "sharkrt.imx.sh";
        /// <summary>
        /// Windows Runtime platform
        /// </summary>
        [Export(typeof(IControllerPlatform))]
        public static readonly IControllerPlatform _WindowsPlatform =
                new ResourcePlatform(PlatformId.SSCP_1_0_BASE, 0x600, "config.param.Winruntime", "",
                                     "windows", "windows", Assembly.GetExecutingAssembly());

        // freertos platforms
        [Export(typeof(IControllerPlatform))]
        public static readonly IControllerPlatform uPlcDMINI02_Platform = new ResourcePlatform(PlatformId.SSCP_1_0_BASE, 0x23, 
            "config.param.mk", "plc_DMINI02.bin" , "uplc_DMINI02", "freertosImx", Assembly.GetExecutingAssembly());         
        
        /// <summary>
        /// This entry differs from DMINI02 only in its value (0x25 instead of 0x23) and its
        /// platform name. Both pass the image name "plc_DMINI02.bin", and the DMINIx2 prototype
        /// accepts both.
        /// </summary>
        [Export(typeof(IControllerPlatform))]
        public static readonly IControllerPlatform uPlcDMINI92_Platform = new ResourcePlatform(PlatformId.SSCP_1_0_BASE, 0x25,
            "config.param.mk", "plc_DMINI02.bin", "uplc_DMINI92", "freertosImx", Assembly.GetExecutingAssembly());

         // new singles-core and 2-cores platforms
        [Export(typeof(IControllerPlatform))]
        public static readonly IControllerPlatform uPlcD00292_Platform = new ResourcePlatform(PlatformId.SSCP_1_0_BASE, 0x26,
            "config.param.mk", "plc_D00292.bin", "uplc_D00292", "freertosImx", Assembly.GetExecutingAssembly());
        /// <summary>
        /// This entry shares the image name "plc_D00192.bin" with the W00192 entry below. Renaming
        /// that file means editing both literals, because nothing links them.
        /// </summary>
        [Export(typeof(IControllerPlatform))]
        public static readonly IControllerPlatform uPlcD00192_Platform = new ResourcePlatform(PlatformId.SSCP_1_0_BASE, 0x27,
            "config.param.mk", "plc_D00192.bin", "uplc_D00192", "freertosImx", Assembly.GetExecutingAssembly());

        //Other mk old platforms
        [Export(typeof(IControllerPlatform))]
        public static readonly IControllerPlatform uPlcW00192_Platform = new ResourcePlatform(PlatformId.SSCP_1_0_BASE, 0x2B,
            "config.param.mk", "plc_D00192.bin", "uplc_W00192", "freertosImx", Assembly.GetExecutingAssembly());
        /// <summary>
        /// Like the other mk entries, this one uses the key "config.param.mk", so it gets the
        /// single-NIC network default from MkControllerConfigurationProperties.
        /// </summary>
        [Export(typeof(IControllerPlatform))]
        public static readonly IControllerPlatform uPlcD00302_Platform = new ResourcePlatform(PlatformId.SSCP_1_0_BASE, 0x2C,
            "config.param.mk", "plc_D00302.bin", "uplc_D00302", "freertosImx", Assembly.GetExecutingAssembly());

        /// <summary>
        /// All eight L070/L970 entries, H and W with -01 and -02 suffixes, pass
        /// "plc_W-L970-02-02.bin". Their values do not follow field order: this -01 entry takes
        /// 0x108, while its -02 sibling below takes 0x102.
        /// </summary>
        [Export(typeof(IControllerPlatform))]
        public static readonly IControllerPlatform uPlcH_L070_02_01_Platform = new ResourcePlatform(PlatformId.SSCP_1_0_BASE, 0x108,
            "config.param.mk", "plc_W-L970-02-02.bin", "uplc_H-L070-02-01", "freertosImx", Assembly.GetExecutingAssembly());

        /// <summary>
        /// The -02 entries of this block take 0x102, 0x103 and 0x104, while the -01 entries take
        /// 0x108 through 0x10C. So keep each value with its field when reordering, not with its
        /// position.
        /// </summary>
        [Export(typeof(IControllerPlatform))]
        public static readonly IControllerPlatform uPlcH_L070_02_02_Platform = new ResourcePlatform(PlatformId.SSCP_1_0_BASE, 0x102,
            "config.param.mk", "plc_W-L970-02-02.bin", "uplc_H-L070-02-02", "freertosImx", Assembly.GetExecutingAssembly());

        [Export(typeof(IControllerPlatform))]
        public static readonly IControllerPlatform uPlcH_L970_02_01_Platform = new ResourcePlatform(PlatformId.SSCP_1_0_BASE, 0x109,
            "config.param.mk", "plc_W-L970-02-02.bin", "uplc_H-L970-02-01", "freertosImx", Assembly.GetExecutingAssembly());

        [Export(typeof(IControllerPlatform))]
        public static readonly IControllerPlatform uPlcH_L970_02_02_Platform = new ResourcePlatform(PlatformId.SSCP_1_0_BASE, 0x10A,
            "config.param.mk", "plc_W-L970-02-02.bin", "uplc_H-L970-02-02", "freertosImx", Assembly.GetExecutingAssembly());

        [Export(typeof(IControllerPlatform))]
        public static readonly IControllerPlatform uPlcW_L070_02_01_Platform = new ResourcePlatform(PlatformId.SSCP_1_0_BASE, 0x10B,
            "config.param.mk", "plc_W-L970-02-02.bin", "uplc_W-L070-02-01", "freertosImx", Assembly.GetExecutingAssembly());

        [Export(typeof(IControllerPlatform))]
        public static readonly IControllerPlatform uPlcW_L070_02_02_Platform = new ResourcePlatform(PlatformId.SSCP_1_0_BASE, 0x103,
            "config.param.mk", "plc_W-L970-02-02.bin", "uplc_W-L070-02-02", "freertosImx", Assembly.GetExecutingAssembly());

        [Export(typeof(IControllerPlatform))]
        public static readonly IControllerPlatform uPlcW_L970_02_01_Platform = new ResourcePlatform(PlatformId.SSCP_1_0_BASE, 0x10C,
            "config.param.mk", "plc_W-L970-02-02.bin", "uplc_W-L970-02-01", "freertosImx", Assembly.GetExecutingAssembly());

        [Export(typeof(IControllerPlatform))]
        public static readonly IControllerPlatform uPlcW_L970_02_02_Platform = new ResourcePlatform(PlatformId.SSCP_1_0_BASE, 0x104,
            "config.param.mk", "plc_W-L970-02-02.bin", "uplc_W-L970-02-02", "freertosImx", Assembly.GetExecutingAssembly());

        /// <summary>
        /// The eight L071/L971 entries pass "plc_W-L971-02-02.bin" instead of the L970 image. Their
        /// values run from 0x10D to 0x113, except H-L071-02-02, which takes 0x105.
        /// </summary>
        [Export(typeof(IControllerPlatform))]
        public static readonly IControllerPlatform uPlcH_L071_02_01_Platform = new ResourcePlatform(PlatformId.SSCP_1_0_BASE, 0x10D,
            "config.param.mk", "plc_W-L971-02-02.bin", "uplc_H-L071-02-01", "freertosImx", Assembly.GetExecutingAssembly());

        [Export(typeof(IControllerPlatform))]
        public static readonly IControllerPlatform uPlcH_L071_02_02_Platform = new ResourcePlatform(PlatformId.SSCP_1_0_BASE, 0x105,
            "config.param.mk", "plc_W-L971-02-02.bin", "uplc_H-L071-02-02", "freertosImx", Assembly.GetExecutingAssembly());

        [Export(typeof(IControllerPlatform))]
        public static readonly IControllerPlatform uPlcH_L971_02_01_Platform = new ResourcePlatform(PlatformId.SSCP_1_0_BASE, 0x10E,
            "config.param.mk", "plc_W-L971-02-02.bin", "uplc_H-L971-02-01", "freertosImx", Assembly.GetExecutingAssembly());

        [Export(typeof(IControllerPlatform))]
        public static readonly IControllerPlatform uPlcH_L971_02_02_Platform = new ResourcePlatform(PlatformId.SSCP_1_0_BASE, 0x10F,
            "config.param.mk", "plc_W-L971-02-02.bin", "uplc_H-L971-02-02", "freertosImx", Assembly.GetExecutingAssembly());

        [Export(typeof(IControllerPlatform))]
        public static readonly IControllerPlatform uPlcW_L071_02_01_Platform = new ResourcePlatform(PlatformId.SSCP_1_0_BASE, 0x110,
            "config.param.mk", "plc_W-L971-02-02.bin", "uplc_W-L071-02-01", "freertosImx", Assembly.GetExecutingAssembly());

        [Export(typeof(IControllerPlatform))]
        public static readonly IControllerPlatform uPlcW_L071_02_02_Platform = new ResourcePlatform(PlatformId.SSCP_1_0_BASE, 0x111,
            "config.param.mk", "plc_W-L971-02-02.bin", "uplc_W-L071-02-02", "freertosImx", Assembly.GetExecutingAssembly());

        [Export(typeof(IControllerPlatform))]
        public static readonly IControllerPlatform uPlcW_L971_02_01_Platform = new ResourcePlatform(PlatformId.SSCP_1_0_BASE, 0x112,
            "config.param.mk", "plc_W-L971-02-02.bin", "uplc_W-L971-02-01", "freertosImx", Assembly.GetExecutingAssembly());

        [Export(typeof(IControllerPlatform))]
        public static readonly IControllerPlatform uPlcW_L971_02_02_Platform = new ResourcePlatform(PlatformId.SSCP_1_0_BASE, 0x113,
            "config.param.mk", "plc_W-L971-02-02.bin", "uplc_W-L971-02-02", "freertosImx", Assembly.GetExecutingAssembly());

        /// <summary>
        /// Unlike the blocks above, each -72 entry passes an image name that matches its own
        /// platform name.
        /// </summary>
        [Export(typeof(IControllerPlatform))]
        public static readonly IControllerPlatform uPlcH_L070_02_72_Platform = new ResourcePlatform(PlatformId.SSCP_1_0_BASE, 0x106,
            "config.param.mk", "plc_H-L070-02-72.bin", "uplc_H-L070-02-72", "freertosImx", Assembly.GetExecutingAssembly());

        [Export(typeof(IControllerPlatform))]
        public static readonly IControllerPlatform uPlcH_L071_02_72_Platform = new ResourcePlatform(PlatformId.SSCP_1_0_BASE, 0x107,
            "config.param.mk", "plc_H-L071-02-72.bin", "uplc_H-L071-02-72", "freertosImx", Assembly.GetExecutingAssembly());


        /// <summary>
        /// This entry and the next two use the key "config.param.mk2eth". That key selects
        /// AdvancedNetworkMk2Property, whose default has two NICs, instead of the single-NIC
        /// override.
        /// </summary>
        [Export(typeof(IControllerPlatform))]
        public static readonly IControllerPlatform uPlcDMIDI02_Platform = new ResourcePlatform(PlatformId.SSCP_1_0_BASE, 0x28,
            "config.param.mk2eth", "plc_DMIDI02.bin", "uplc_DMIDI02", "freertosImx", Assembly.GetExecutingAssembly());

        /// <summary>
        /// This entry passes the DMIDI02 image name, just as DMINI92 passes the DMINI02 one.
        /// </summary>
        [Export(typeof(IControllerPlatform))]
        public static readonly IControllerPlatform uPlcDMIDI92_Platform = new ResourcePlatform(PlatformId.SSCP_1_0_BASE, 0x29,
            "config.param.mk2eth", "plc_DMIDI02.bin", "uplc_DMIDI92", "freertosImx", Assembly.GetExecutingAssembly());

        /// <summary>
        /// DMAXI92 has its own image name, and its value 0x2A falls between DMIDI92 (0x29) and
        /// W00192 (0x2B).
        /// </summary>
        [Export(typeof(IControllerPlatform))]
        public static readonly IControllerPlatform uPlcDMAXI92_Platform = new ResourcePlatform(PlatformId.SSCP_1_0_BASE, 0x2A,
            "config.param.mk2eth", "plc_DMAXI92.bin", "uplc_DMAXI92", "freertosImx", Assembly.GetExecutingAssembly());

        // LinuxPlatform
        [Export(typeof(IControllerPlatform))]
        public static readonly IControllerPlatform Linuxdmaxi90_Platform = new ResourcePlatform(PlatformId.SSCP_1_0_BASE, 0x403,
            "config.param.mk", ImxRtImageFilename, "D-MAXI-90", "sharkimx", Assembly.GetExecutingAssembly());




        /// <summary>
        /// The key "config.param.Freertos" is not one of the two keys listed by
        /// MkControllerConfigurationProperties. This entry uses the family "freertos", not
        /// "freertosImx".
        /// </summary>
        [Export(typeof(IControllerPlatform))]
        public static readonly IControllerPlatform uPlcDMINI11_Platform = new ResourcePlatform(PlatformId.SSCP_1_0_BASE, 0x05,
            "config.param.Freertos", "UPLC_DMINI11.bin", "uplc_DMINI11", "freertos", Assembly.GetExecutingAssembly());

        [Export(typeof(IControllerPlatform))]
        public static readonly IControllerPlatform uPlcTorlalia_Platform = new ResourcePlatform(PlatformId.SSCP_1_0_BASE, 0x10,
            "config.param.Freertos", "UPLC_TORLALIA.bin", "uplc_Torlalia", "freertos", Assembly.GetExecutingAssembly());

        /// <summary>
        /// Like the two entries above it, this one passes an upper-case image name and the
        /// "config.param.Freertos" key.
        /// </summary>
        [Export(typeof(IControllerPlatform))]
        public static readonly IControllerPlatform uPlcENC_Platform = new ResourcePlatform(PlatformId.SSCP_1_0_BASE, 0x100,
            "config.param.Freertos", "UPLC_ENC.bin", "uplc_ENC", "freertos", Assembly.GetExecutingAssembly());

    }
}
