/*
 * Builds the controller platform and controller prototype objects that this assembly publishes to
 * a MEF composition container, each as a private static field marked with Export. Each platform is
 * a ResourcePlatform made from a PlatformId, a number, a configuration parameter name, the shared
 * runtime image file name, a platform key, the string "rpi" and this assembly. Each prototype is a
 * UnipiAutoDevicePrototype that ties one prototype-name constant to exactly one platform field.
 * Prototypes read platform fields while they are created, so declaration order matters. The
 * container sees the same platform object twice: once as its own export and once inside the
 * prototype that lists it.
 */
using System.Reflection;
using System.ComponentModel.Composition;

using RALROVO.Drivers.SscpParser;

namespace RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel
{
    /// <summary>
    /// Static and internal, so it is never instantiated and has no callable members; the objects it
    /// builds leave it through the Export attributes on its fields. C# runs static field
    /// initialisers in textual order the first time the type is initialised. That is why every
    /// platform field must stay above any prototype field that lists it: moving a prototype above
    /// its platform would make its platform array hold null.
    /// </summary>
    internal static class Platforms
    {
        // Resources
        #region Resources
        const string m_RtImageFilename = "mervisrt.rpi.sh";
        #endregion

        #region Controllers 
        //Definitions of fixed parts of protoype names
        const string m_LinuxUPNeuron_S103_PrototypeName = "Modbus.UniPiTechnology.Neuron_S103.1.0.v2_1";
        /// <summary>
        /// Used twice by m_LinuxUPNeuron_M103_Prototype, as its name and as the single entry of its
        /// name array. Being a const, it is substituted at compile time, so unlike the platform
        /// fields its position in the class does not matter.
        /// </summary>
        const string m_LinuxUPNeuron_M103_PrototypeName = "Modbus.UniPiTechnology.Neuron_M103.1.0.v2_1";
        /// <summary>
        /// Feeds m_LinuxUPNeuron_M203_Prototype, which links to the platform numbered 769. Changing
        /// this string changes the prototype name and its listed name together, because both
        /// arguments use this one constant.
        /// </summary>
        const string m_LinuxUPNeuron_M203_PrototypeName = "Modbus.UniPiTechnology.Neuron_M203.1.0.v2_1";
        /// <summary>
        /// Paired through m_LinuxUPNeuron_M303_Prototype with the platform numbered 1025 and key
        /// "unipi2_m303_rpi2".
        /// </summary>
        const string m_LinuxUPNeuron_M303_PrototypeName = "Modbus.UniPiTechnology.Neuron_M303.1.0.v2_1";
        /// <summary>
        /// Paired through m_LinuxUPNeuron_M403_Prototype with the platform numbered 1281; no other
        /// prototype in the class repeats this string.
        /// </summary>
        const string m_LinuxUPNeuron_M403_PrototypeName = "Modbus.UniPiTechnology.Neuron_M403.1.0.v2_1";
        /// <summary>
        /// Paired through m_LinuxUPNeuron_M503_Prototype with the platform numbered 2305. The
        /// number does not follow the declaration order of its neighbours, so the next value cannot
        /// be read off the constant above.
        /// </summary>
        const string m_LinuxUPNeuron_M503_PrototypeName = "Modbus.UniPiTechnology.Neuron_M503.1.0.v2_1";
        /// <summary>
        /// Paired through m_LinuxUPNeuron_M523_Prototype with the platform numbered 2321, which
        /// uses the same "config.param.UniPiWifi" value as the other platforms in its group.
        /// </summary>
        const string m_LinuxUPNeuron_M523_PrototypeName = "Modbus.UniPiTechnology.Neuron_M523.1.0.v2_1";
        /// <summary>
        /// Declared next to the other M names but used by m_LinuxUPNeuron_M603_Prototype, whose
        /// platform field, numbered 3073, is the last platform declared in its group.
        /// </summary>
        const string m_LinuxUPNeuron_M603_PrototypeName = "Modbus.UniPiTechnology.Neuron_M603.1.0.v2_1";
        /// <summary>
        /// Paired through m_LinuxUPNeuron_L203_Prototype with the platform numbered 1537 and key
        /// "unipi2_l203_rpi2".
        /// </summary>
        const string m_LinuxUPNeuron_L203_PrototypeName = "Modbus.UniPiTechnology.Neuron_L203.1.0.v2_1";
        /// <summary>
        /// Paired through m_LinuxUPNeuron_L303_Prototype with the platform numbered 1793.
        /// </summary>
        const string m_LinuxUPNeuron_L303_PrototypeName = "Modbus.UniPiTechnology.Neuron_L303.1.0.v2_1";
        /// <summary>
        /// Paired through m_LinuxUPNeuron_L403_Prototype with the platform numbered 2049.
        /// </summary>
        const string m_LinuxUPNeuron_L403_PrototypeName = "Modbus.UniPiTechnology.Neuron_L403.1.0.v2_1";
        /// <summary>
        /// Paired through m_LinuxUPNeuron_L503_Prototype with the platform numbered 2561, which is
        /// larger than the number for L523 (2577) only by 16, even though L513 is declared between
        /// them.
        /// </summary>
        const string m_LinuxUPNeuron_L503_PrototypeName = "Modbus.UniPiTechnology.Neuron_L503.1.0.v2_1";
        /// <summary>
        /// Paired through m_LinuxUPNeuron_L513_Prototype with the platform numbered 2817.
        /// </summary>
        const string m_LinuxUPNeuron_L513_PrototypeName = "Modbus.UniPiTechnology.Neuron_L513.1.0.v2_1";
        /// <summary>
        /// Paired through m_LinuxUPNeuron_L523_Prototype with the platform numbered 2577. That
        /// platform is declared after L513 (2817) despite having the smaller number.
        /// </summary>
        const string m_LinuxUPNeuron_L523_PrototypeName = "Modbus.UniPiTechnology.Neuron_L523.1.0.v2_1";
        /// <summary>
        /// The last of the fifteen m_LinuxUPNeuron_* name constants, used by
        /// m_LinuxUPNeuron_L533_Prototype with the platform numbered 2833. Each of the fifteen has
        /// exactly one prototype field.
        /// </summary>
        const string m_LinuxUPNeuron_L533_PrototypeName = "Modbus.UniPiTechnology.Neuron_L533.1.0.v2_1";

        // UniPi PLC Axon 
        const string m_LinuxUPAxon_S105_PrototypeName = "Modbus.UniPiTechnology.Axon_S105.1.0.v2_1";
        /// <summary>
        /// Used as both name arguments of m_LinuxUPAxon_S115_Prototype, which links to the platform
        /// numbered 4128.
        /// </summary>
        const string m_LinuxUPAxon_S115_PrototypeName = "Modbus.UniPiTechnology.Axon_S115.1.0.v2_1";
        /// <summary>
        /// Used by m_LinuxUPAxon_S155_Prototype. Its platform, numbered 4144, is one of the two in
        /// the class that pass "config.param.UniPiWifiSecondEth".
        /// </summary>
        const string m_LinuxUPAxon_S155_PrototypeName = "Modbus.UniPiTechnology.Axon_S155.1.0.v2_1";
        /// <summary>
        /// Used by m_LinuxUPAxon_S165_Prototype. Its platform, numbered 4320, passes
        /// "config.param.UniPiWifiLte", as do only the M265 and M565 platforms.
        /// </summary>
        const string m_LinuxUPAxon_S165_PrototypeName = "Modbus.UniPiTechnology.Axon_S165.1.0.v2_1";
        /// <summary>
        /// Used by m_LinuxUPAxon_S175_Prototype. Its platform, numbered 4368, shares
        /// "config.param.UniPiWifiSecondEth" with the S155 platform.
        /// </summary>
        const string m_LinuxUPAxon_S175_PrototypeName = "Modbus.UniPiTechnology.Axon_S175.1.0.v2_1";
        /// <summary>
        /// Used by m_LinuxUPAxon_S205_Prototype with the platform numbered 4160.
        /// </summary>
        const string m_LinuxUPAxon_S205_PrototypeName = "Modbus.UniPiTechnology.Axon_S205.1.0.v2_1";
        /// <summary>
        /// Used by m_LinuxUPAxon_S215_Prototype with the platform numbered 4176.
        /// </summary>
        const string m_LinuxUPAxon_S215_PrototypeName = "Modbus.UniPiTechnology.Axon_S215.1.0.v2_1";
        /// <summary>
        /// Used by m_LinuxUPAxon_S505_Prototype with the platform numbered 4192.
        /// </summary>
        const string m_LinuxUPAxon_S505_PrototypeName = "Modbus.UniPiTechnology.Axon_S505.1.0.v2_1";
        /// <summary>
        /// Used by m_LinuxUPAxon_S515_Prototype with the platform numbered 4208.
        /// </summary>
        const string m_LinuxUPAxon_S515_PrototypeName = "Modbus.UniPiTechnology.Axon_S515.1.0.v2_1";
        /// <summary>
        /// Used by m_LinuxUPAxon_S605_Prototype with the platform numbered 4224.
        /// </summary>
        const string m_LinuxUPAxon_S605_PrototypeName = "Modbus.UniPiTechnology.Axon_S605.1.0.v2_1";
        /// <summary>
        /// Used by m_LinuxUPAxon_M205_Prototype with the platform numbered 4240.
        /// </summary>
        const string m_LinuxUPAxon_M205_PrototypeName = "Modbus.UniPiTechnology.Axon_M205.1.0.v2_1";
        /// <summary>
        /// Used by m_LinuxUPAxon_M265_Prototype. Its platform, numbered 4336, is one of the three
        /// using "config.param.UniPiWifiLte".
        /// </summary>
        const string m_LinuxUPAxon_M265_PrototypeName = "Modbus.UniPiTechnology.Axon_M265.1.0.v2_1";
        /// <summary>
        /// Used by m_LinuxUPAxon_M505_Prototype with the platform numbered 4256.
        /// </summary>
        const string m_LinuxUPAxon_M505_PrototypeName = "Modbus.UniPiTechnology.Axon_M505.1.0.v2_1";
        /// <summary>
        /// Used by m_LinuxUPAxon_M515_Prototype with the platform numbered 4272.
        /// </summary>
        const string m_LinuxUPAxon_M515_PrototypeName = "Modbus.UniPiTechnology.Axon_M515.1.0.v2_1";
        /// <summary>
        /// Used by m_LinuxUPAxon_M525_Prototype with the platform numbered 4384. That number sits
        /// above those of platforms declared after it, such as M565 (4352).
        /// </summary>
        const string m_LinuxUPAxon_M525_PrototypeName = "Modbus.UniPiTechnology.Axon_M525.1.0.v2_1";
        /// <summary>
        /// Used by m_LinuxUPAxon_M535_Prototype with the platform numbered 4400.
        /// </summary>
        const string m_LinuxUPAxon_M535_PrototypeName = "Modbus.UniPiTechnology.Axon_M535.1.0.v2_1";
        /// <summary>
        /// Used by m_LinuxUPAxon_M565_Prototype with the platform numbered 4352 and the
        /// "config.param.UniPiWifiLte" configuration value.
        /// </summary>
        const string m_LinuxUPAxon_M565_PrototypeName = "Modbus.UniPiTechnology.Axon_M565.1.0.v2_1";
        /// <summary>
        /// Used by m_LinuxUPAxon_L205_Prototype with the platform numbered 4288.
        /// </summary>
        const string m_LinuxUPAxon_L205_PrototypeName = "Modbus.UniPiTechnology.Axon_L205.1.0.v2_1";
        /// <summary>
        /// Used by m_LinuxUPAxon_L505_Prototype with the platform numbered 4304.
        /// </summary>
        const string m_LinuxUPAxon_L505_PrototypeName = "Modbus.UniPiTechnology.Axon_L505.1.0.v2_1";
        /// <summary>
        /// The last of the nineteen m_LinuxUPAxon_* name constants, used by
        /// m_LinuxUPAxon_L525_Prototype with the platform numbered 4416, the highest number among
        /// this group's platforms.
        /// </summary>
        const string m_LinuxUPAxon_L525_PrototypeName = "Modbus.UniPiTechnology.Axon_L525.1.0.v2_1";

        ///////////////////////////////////////
        //Platform for Raspberry Pi
        ///////////////////////////////////////
        [Export(typeof(IControllerPlatform))]
        static IControllerPlatform m_LinuxRaspberryPi_Platform = new ResourcePlatform(
                                                                            PlatformId.Linux,
                                                                            7,
                                                                            "config.param.Rpi",
                                                                            m_RtImageFilename,
                                                                            "raspberry_pi",
                                                                            "rpi",
                                                                            Assembly.GetExecutingAssembly());

        ///////////////////////////////////////
        // Platforms for Unipi1
        ///////////////////////////////////////
        [Export(typeof(IControllerPlatform))]
        static IControllerPlatform m_LinuxUniPi_Platform = new ResourcePlatform(
                                                                            PlatformId.Linux,
                                                                            10,
                                                                            "config.param.UniPi",
                                                                            m_RtImageFilename,
                                                                            "unipi1",
                                                                            "rpi",
                                                                            Assembly.GetExecutingAssembly());
        /// <summary>
        /// Same PlatformId, image file and "rpi" argument as the field above, but with number 11,
        /// key "unipi1_rpi2" and "config.param.UniPiWifi" instead of "config.param.UniPi". No
        /// prototype in this class lists this platform, so it is exported only on its own.
        /// </summary>
        [Export(typeof(IControllerPlatform))]
        static IControllerPlatform m_LinuxUniPi_Rpi2_Platform = new ResourcePlatform(
                                                                            PlatformId.Linux,
                                                                            11,
                                                                            "config.param.UniPiWifi",
                                                                            m_RtImageFilename,
                                                                            "unipi1_rpi2",
                                                                            "rpi",
                                                                            Assembly.GetExecutingAssembly());

        ///////////////////////////////////////
        // Platform for UniPiLite
        ///////////////////////////////////////
        [Export(typeof(IControllerPlatform))]
        static IControllerPlatform m_UniPiLite_Platform = new ResourcePlatform(
                                                                            PlatformId.UniPi,
                                                                            32768,
                                                                            "config.param.UniPi",
                                                                            m_RtImageFilename,
                                                                            "unipilite",
                                                                            "rpi",
                                                                            Assembly.GetExecutingAssembly());

        /// <summary>
        /// Mirrors the 32768 platform above with number 32769, key "unipilite_rpi2" and the
        /// "config.param.UniPiWifi" value. The pair are the only PlatformId.UniPi platforms here
        /// with numbers above 4416.
        /// </summary>
        [Export(typeof(IControllerPlatform))]
        static IControllerPlatform m_UniPiLite_Rpi2_Platform = new ResourcePlatform(
                                                                            PlatformId.UniPi,
                                                                            32769,
                                                                            "config.param.UniPiWifi",
                                                                            m_RtImageFilename,
                                                                            "unipilite_rpi2",
                                                                            "rpi",
                                                                            Assembly.GetExecutingAssembly());

        ///////////////////////////////////////
        // Platforms for obsolete Unipi2
        ///////////////////////////////////////
        [Export(typeof(IControllerPlatform))]
        static IControllerPlatform m_LinuxUniPi2_Gen_Platform_old = new ResourcePlatform(
                                                                            PlatformId.Linux,
                                                                            12,
                                                                            "config.param.UniPi",
                                                                            m_RtImageFilename,
                                                                            "unipi2",
                                                                            "rpi",
                                                                            Assembly.GetExecutingAssembly());

        /// <summary>
        /// Unlike most platforms whose key ends in "_rpi2", this one keeps "config.param.UniPi";
        /// only the platform numbered 1 below shares that choice. It is built with PlatformId.Linux
        /// and number 13, next to its sibling numbered 12.
        /// </summary>
        [Export(typeof(IControllerPlatform))]
        static IControllerPlatform m_LinuxUniPi2_Gen_Rpi2_Platform_old = new ResourcePlatform(
                                                                            PlatformId.Linux,
                                                                            13,
                                                                            "config.param.UniPi",
                                                                            m_RtImageFilename,
                                                                            "unipi2_rpi2",
                                                                            "rpi",
                                                                            Assembly.GetExecutingAssembly());

        ///////////////////////////////////////
        // Platforms for Unipi 2.0
        ///////////////////////////////////////
        [Export(typeof(IControllerPlatform))]
        static IControllerPlatform m_LinuxUniPi2_Gen_Platform = new ResourcePlatform(
                                                                            PlatformId.UniPi,
                                                                            0,
                                                                            "config.param.UniPi",
                                                                            m_RtImageFilename,
                                                                            "unipi2_gen",
                                                                            "rpi",
                                                                            Assembly.GetExecutingAssembly());

        /// <summary>
        /// Shares "config.param.UniPi" with the platform numbered 0 above and differs only in
        /// number 1 and key "unipi2_gen_rpi2". Neither of these two platforms is referenced by any
        /// prototype.
        /// </summary>
        [Export(typeof(IControllerPlatform))]
        static IControllerPlatform m_LinuxUniPi2_Gen_Rpi2_Platform = new ResourcePlatform(
                                                                            PlatformId.UniPi,
                                                                            1,
                                                                            "config.param.UniPi",
                                                                            m_RtImageFilename,
                                                                            "unipi2_gen_rpi2",
                                                                            "rpi",
                                                                            Assembly.GetExecutingAssembly());

        /// <summary>
        /// The first platform field that a prototype refers to: m_LinuxUPNeuron_S103_Prototype
        /// wraps this object in its one-element platform array. It must therefore stay above that
        /// prototype, or the array would hold null at initialisation.
        /// </summary>
        [Export(typeof(IControllerPlatform))]
        static IControllerPlatform m_LinuxUniPi2_S103_Rpi2_Platform = new ResourcePlatform(
                                                                            PlatformId.UniPi,
                                                                            257,
                                                                            "config.param.UniPiWifi",
                                                                            m_RtImageFilename,
                                                                            "unipi2_s103_rpi2",
                                                                            "rpi",
                                                                            Assembly.GetExecutingAssembly());

        /// <summary>
        /// Referenced by m_LinuxUPNeuron_M103_Prototype. The same instance is also exported here
        /// under IControllerPlatform, so the container can hold it under both contracts.
        /// </summary>
        [Export(typeof(IControllerPlatform))]
        static IControllerPlatform m_LinuxUniPi2_M103_Rpi2_Platform = new ResourcePlatform(
                                                                            PlatformId.UniPi,
                                                                            513,
                                                                            "config.param.UniPiWifi",
                                                                            m_RtImageFilename,
                                                                            "unipi2_m103_rpi2",
                                                                            "rpi",
                                                                            Assembly.GetExecutingAssembly());

        /// <summary>
        /// Referenced by m_LinuxUPNeuron_M203_Prototype; number 769, key "unipi2_m203_rpi2".
        /// </summary>
        [Export(typeof(IControllerPlatform))]
        static IControllerPlatform m_LinuxUniPi2_M203_Rpi2_Platform = new ResourcePlatform(
                                                                            PlatformId.UniPi,
                                                                            769,
                                                                            "config.param.UniPiWifi",
                                                                            m_RtImageFilename,
                                                                            "unipi2_m203_rpi2",
                                                                            "rpi",
                                                                            Assembly.GetExecutingAssembly());

        /// <summary>
        /// Referenced by m_LinuxUPNeuron_M303_Prototype; number 1025, key "unipi2_m303_rpi2".
        /// </summary>
        [Export(typeof(IControllerPlatform))]
        static IControllerPlatform m_LinuxUniPi2_M303_Rpi2_Platform = new ResourcePlatform(
                                                                            PlatformId.UniPi,
                                                                            1025,
                                                                            "config.param.UniPiWifi",
                                                                            m_RtImageFilename,
                                                                            "unipi2_m303_rpi2",
                                                                            "rpi",
                                                                            Assembly.GetExecutingAssembly());

        /// <summary>
        /// Referenced by m_LinuxUPNeuron_M403_Prototype; number 1281, key "unipi2_m403_rpi2".
        /// </summary>
        [Export(typeof(IControllerPlatform))]
        static IControllerPlatform m_LinuxUniPi2_M403_Rpi2_Platform = new ResourcePlatform(
                                                                            PlatformId.UniPi,
                                                                            1281,
                                                                            "config.param.UniPiWifi",
                                                                            m_RtImageFilename,
                                                                            "unipi2_m403_rpi2",
                                                                            "rpi",
                                                                            Assembly.GetExecutingAssembly());
        /// <summary>
        /// Referenced by m_LinuxUPNeuron_M503_Prototype. Its number, 2305, is higher than those of
        /// several L platforms declared after it, so numbers here do not grow with position.
        /// </summary>
        [Export(typeof(IControllerPlatform))]
        static IControllerPlatform m_LinuxUniPi2_M503_Rpi2_Platform = new ResourcePlatform(
                                                                            PlatformId.UniPi,
                                                                            2305,
                                                                            "config.param.UniPiWifi",
                                                                            m_RtImageFilename,
                                                                            "unipi2_m503_rpi2",
                                                                            "rpi",
                                                                            Assembly.GetExecutingAssembly());
        /// <summary>
        /// Referenced by m_LinuxUPNeuron_M523_Prototype; number 2321, key "unipi2_m523_rpi2".
        /// </summary>
        [Export(typeof(IControllerPlatform))]
        static IControllerPlatform m_LinuxUniPi2_M523_Rpi2_Platform = new ResourcePlatform(
                                                                            PlatformId.UniPi,
                                                                            2321,
                                                                            "config.param.UniPiWifi",
                                                                            m_RtImageFilename,
                                                                            "unipi2_m523_rpi2",
                                                                            "rpi",
                                                                            Assembly.GetExecutingAssembly());

        /// <summary>
        /// Referenced by m_LinuxUPNeuron_L203_Prototype; number 1537, key "unipi2_l203_rpi2".
        /// </summary>
        [Export(typeof(IControllerPlatform))]
        static IControllerPlatform m_LinuxUniPi2_L203_Rpi2_Platform = new ResourcePlatform(
                                                                            PlatformId.UniPi,
                                                                            1537,
                                                                            "config.param.UniPiWifi",
                                                                            m_RtImageFilename,
                                                                            "unipi2_l203_rpi2",
                                                                            "rpi",
                                                                            Assembly.GetExecutingAssembly());

        /// <summary>
        /// Referenced by m_LinuxUPNeuron_L303_Prototype; number 1793, key "unipi2_l303_rpi2".
        /// </summary>
        [Export(typeof(IControllerPlatform))]
        static IControllerPlatform m_LinuxUniPi2_L303_Rpi2_Platform = new ResourcePlatform(
                                                                            PlatformId.UniPi,
                                                                            1793,
                                                                            "config.param.UniPiWifi",
                                                                            m_RtImageFilename,
                                                                            "unipi2_l303_rpi2",
                                                                            "rpi",
                                                                            Assembly.GetExecutingAssembly());

        /// <summary>
        /// Referenced by m_LinuxUPNeuron_L403_Prototype; number 2049, key "unipi2_l403_rpi2".
        /// </summary>
        [Export(typeof(IControllerPlatform))]
        static IControllerPlatform m_LinuxUniPi2_L403_Rpi2_Platform = new ResourcePlatform(
                                                                            PlatformId.UniPi,
                                                                            2049,
                                                                            "config.param.UniPiWifi",
                                                                            m_RtImageFilename,
                                                                            "unipi2_l403_rpi2",
                                                                            "rpi",
                                                                            Assembly.GetExecutingAssembly());

        /// <summary>
        /// Referenced by m_LinuxUPNeuron_L503_Prototype; number 2561, key "unipi2_l503_rpi2".
        /// </summary>
        [Export(typeof(IControllerPlatform))]
        static IControllerPlatform m_LinuxUniPi2_L503_Rpi2_Platform = new ResourcePlatform(
                                                                            PlatformId.UniPi,
                                                                            2561,
                                                                            "config.param.UniPiWifi",
                                                                            m_RtImageFilename,
                                                                            "unipi2_l503_rpi2",
                                                                            "rpi",
                                                                            Assembly.GetExecutingAssembly());


        /// <summary>
        /// Referenced by m_LinuxUPNeuron_L513_Prototype; number 2817, key "unipi2_l513_rpi2".
        /// </summary>
        [Export(typeof(IControllerPlatform))]
        static IControllerPlatform m_LinuxUniPi2_L513_Rpi2_Platform = new ResourcePlatform(
                                                                            PlatformId.UniPi,
                                                                            2817,
                                                                            "config.param.UniPiWifi",
                                                                            m_RtImageFilename,
                                                                            "unipi2_l513_rpi2",
                                                                            "rpi",
                                                                            Assembly.GetExecutingAssembly());

        /// <summary>
        /// Referenced by m_LinuxUPNeuron_L523_Prototype. Its number, 2577, is lower than the L513
        /// platform's 2817 even though it is declared later.
        /// </summary>
        [Export(typeof(IControllerPlatform))]
        static IControllerPlatform m_LinuxUniPi2_L523_Rpi2_Platform = new ResourcePlatform(
                                                                            PlatformId.UniPi,
                                                                            2577,
                                                                            "config.param.UniPiWifi",
                                                                            m_RtImageFilename,
                                                                            "unipi2_l523_rpi2",
                                                                            "rpi",
                                                                            Assembly.GetExecutingAssembly());

        /// <summary>
        /// Referenced by m_LinuxUPNeuron_L533_Prototype; number 2833, key "unipi2_l533_rpi2".
        /// </summary>
        [Export(typeof(IControllerPlatform))]
        static IControllerPlatform m_LinuxUniPi2_L533_Rpi2_Platform = new ResourcePlatform(
                                                                            PlatformId.UniPi,
                                                                            2833,
                                                                            "config.param.UniPiWifi",
                                                                            m_RtImageFilename,
                                                                            "unipi2_l533_rpi2",
                                                                            "rpi",
                                                                            Assembly.GetExecutingAssembly());

        /// <summary>
        /// Declared last in its group but still above the prototype region, so
        /// m_LinuxUPNeuron_M603_Prototype sees it already built. Its number, 3073, is the highest
        /// among the platforms referenced by the m_LinuxUPNeuron_* prototypes.
        /// </summary>
        [Export(typeof(IControllerPlatform))]
        static IControllerPlatform m_LinuxUniPi2_M603_Rpi2_Platform = new ResourcePlatform(
                                                                            PlatformId.UniPi,
                                                                            3073,
                                                                            "config.param.UniPiWifi",
                                                                            m_RtImageFilename,
                                                                            "unipi2_m603_rpi2",
                                                                            "rpi",
                                                                            Assembly.GetExecutingAssembly());
        ///////////////////////////////////////
        // Prototypes for UniPi 2.0
        ///////////////////////////////////////

        #region Unipi 2.0 prototypes
        [Export(typeof(IControllerPrototype))] static IControllerPrototype m_LinuxUPNeuron_S103_Prototype = new UnipiAutoDevicePrototype(m_LinuxUPNeuron_S103_PrototypeName, "Tcp", new[] { m_LinuxUPNeuron_S103_PrototypeName }, new[] { m_LinuxUniPi2_S103_Rpi2_Platform });
        /// <summary>
        /// Passes the same constant as the prototype name and as the sole entry of the name array,
        /// with the same "Tcp" string every prototype here uses. new[] infers string[] for the
        /// names and IControllerPlatform[] for the platform, from the field type.
        /// </summary>
        [Export(typeof(IControllerPrototype))] static IControllerPrototype m_LinuxUPNeuron_M103_Prototype = new UnipiAutoDevicePrototype(m_LinuxUPNeuron_M103_PrototypeName, "Tcp", new[] { m_LinuxUPNeuron_M103_PrototypeName }, new[] { m_LinuxUniPi2_M103_Rpi2_Platform });
        /// <summary>
        /// Links the M203 name to the platform numbered 769. Replacing the platform field here with
        /// another group's field would attach this prototype to that platform instead.
        /// </summary>
        [Export(typeof(IControllerPrototype))] static IControllerPrototype m_LinuxUPNeuron_M203_Prototype = new UnipiAutoDevicePrototype(m_LinuxUPNeuron_M203_PrototypeName, "Tcp", new[] { m_LinuxUPNeuron_M203_PrototypeName }, new[] { m_LinuxUniPi2_M203_Rpi2_Platform });
        /// <summary>
        /// Links the M303 name to the platform numbered 1025; it is exported separately from that
        /// platform under IControllerPrototype.
        /// </summary>
        [Export(typeof(IControllerPrototype))] static IControllerPrototype m_LinuxUPNeuron_M303_Prototype = new UnipiAutoDevicePrototype(m_LinuxUPNeuron_M303_PrototypeName, "Tcp", new[] { m_LinuxUPNeuron_M303_PrototypeName }, new[] { m_LinuxUniPi2_M303_Rpi2_Platform });
        /// <summary>
        /// Links the M403 name to the platform numbered 1281.
        /// </summary>
        [Export(typeof(IControllerPrototype))] static IControllerPrototype m_LinuxUPNeuron_M403_Prototype = new UnipiAutoDevicePrototype(m_LinuxUPNeuron_M403_PrototypeName, "Tcp", new[] { m_LinuxUPNeuron_M403_PrototypeName }, new[] { m_LinuxUniPi2_M403_Rpi2_Platform });
        /// <summary>
        /// Links the M503 name to the platform numbered 2305.
        /// </summary>
        [Export(typeof(IControllerPrototype))] static IControllerPrototype m_LinuxUPNeuron_M503_Prototype = new UnipiAutoDevicePrototype(m_LinuxUPNeuron_M503_PrototypeName, "Tcp", new[] { m_LinuxUPNeuron_M503_PrototypeName }, new[] { m_LinuxUniPi2_M503_Rpi2_Platform });
        /// <summary>
        /// Links the M523 name to the platform numbered 2321.
        /// </summary>
        [Export(typeof(IControllerPrototype))] static IControllerPrototype m_LinuxUPNeuron_M523_Prototype = new UnipiAutoDevicePrototype(m_LinuxUPNeuron_M523_PrototypeName, "Tcp", new[] { m_LinuxUPNeuron_M523_PrototypeName }, new[] { m_LinuxUniPi2_M523_Rpi2_Platform });
        /// <summary>
        /// Links the M603 name to the platform numbered 3073, whose field is declared after the L
        /// platforms but still above this line.
        /// </summary>
        [Export(typeof(IControllerPrototype))] static IControllerPrototype m_LinuxUPNeuron_M603_Prototype = new UnipiAutoDevicePrototype(m_LinuxUPNeuron_M603_PrototypeName, "Tcp", new[] { m_LinuxUPNeuron_M603_PrototypeName }, new[] { m_LinuxUniPi2_M603_Rpi2_Platform });
        /// <summary>
        /// Links the L203 name to the platform numbered 1537.
        /// </summary>
        [Export(typeof(IControllerPrototype))] static IControllerPrototype m_LinuxUPNeuron_L203_Prototype = new UnipiAutoDevicePrototype(m_LinuxUPNeuron_L203_PrototypeName, "Tcp", new[] { m_LinuxUPNeuron_L203_PrototypeName }, new[] { m_LinuxUniPi2_L203_Rpi2_Platform });
        /// <summary>
        /// Links the L303 name to the platform numbered 1793.
        /// </summary>
        [Export(typeof(IControllerPrototype))] static IControllerPrototype m_LinuxUPNeuron_L303_Prototype = new UnipiAutoDevicePrototype(m_LinuxUPNeuron_L303_PrototypeName, "Tcp", new[] { m_LinuxUPNeuron_L303_PrototypeName }, new[] { m_LinuxUniPi2_L303_Rpi2_Platform });
        /// <summary>
        /// Links the L403 name to the platform numbered 2049.
        /// </summary>
        [Export(typeof(IControllerPrototype))] static IControllerPrototype m_LinuxUPNeuron_L403_Prototype = new UnipiAutoDevicePrototype(m_LinuxUPNeuron_L403_PrototypeName, "Tcp", new[] { m_LinuxUPNeuron_L403_PrototypeName }, new[] { m_LinuxUniPi2_L403_Rpi2_Platform });
        /// <summary>
        /// Links the L503 name to the platform numbered 2561.
        /// </summary>
        [Export(typeof(IControllerPrototype))] static IControllerPrototype m_LinuxUPNeuron_L503_Prototype = new UnipiAutoDevicePrototype(m_LinuxUPNeuron_L503_PrototypeName, "Tcp", new[] { m_LinuxUPNeuron_L503_PrototypeName }, new[] { m_LinuxUniPi2_L503_Rpi2_Platform });
        /// <summary>
        /// Links the L513 name to the platform numbered 2817.
        /// </summary>
        [Export(typeof(IControllerPrototype))] static IControllerPrototype m_LinuxUPNeuron_L513_Prototype = new UnipiAutoDevicePrototype(m_LinuxUPNeuron_L513_PrototypeName, "Tcp", new[] { m_LinuxUPNeuron_L513_PrototypeName }, new[] { m_LinuxUniPi2_L513_Rpi2_Platform });
        /// <summary>
        /// Links the L523 name to the platform numbered 2577.
        /// </summary>
        [Export(typeof(IControllerPrototype))] static IControllerPrototype m_LinuxUPNeuron_L523_Prototype = new UnipiAutoDevicePrototype(m_LinuxUPNeuron_L523_PrototypeName, "Tcp", new[] { m_LinuxUPNeuron_L523_PrototypeName }, new[] { m_LinuxUniPi2_L523_Rpi2_Platform });
        /// <summary>
        /// Closes this region. Its fifteen prototypes cover exactly the fifteen platforms numbered
        /// 257 to 3073, and each lists a single platform.
        /// </summary>
        [Export(typeof(IControllerPrototype))] static IControllerPrototype m_LinuxUPNeuron_L533_Prototype = new UnipiAutoDevicePrototype(m_LinuxUPNeuron_L533_PrototypeName, "Tcp", new[] { m_LinuxUPNeuron_L533_PrototypeName }, new[] { m_LinuxUniPi2_L533_Rpi2_Platform });
        #endregion

        ///////////////////////////////////////
        // Platforms for UniPi Axon
        ///////////////////////////////////////
        [Export(typeof(IControllerPlatform))]
        static IControllerPlatform m_LinuxUPAxon_S105_Platform = new ResourcePlatform(
                                                                            PlatformId.UniPi,
                                                                            4112,
                                                                            "config.param.UniPiWifi",
                                                                            m_RtImageFilename,
                                                                            "up_axon_s105",
                                                                            "rpi",
                                                                            Assembly.GetExecutingAssembly());

        /// <summary>
        /// Second of the nineteen platforms in this group, numbered 4128, with the common
        /// "config.param.UniPiWifi" value. Each is listed by exactly one m_LinuxUPAxon_* prototype
        /// declared further down.
        /// </summary>
        [Export(typeof(IControllerPlatform))]
        static IControllerPlatform m_LinuxUPAxon_S115_Platform = new ResourcePlatform(
                                                                            PlatformId.UniPi,
                                                                            4128,
                                                                            "config.param.UniPiWifi",
                                                                            m_RtImageFilename,
                                                                            "up_axon_s115",
                                                                            "rpi",
                                                                            Assembly.GetExecutingAssembly());

        /// <summary>
        /// One of the two platforms passing "config.param.UniPiWifiSecondEth" instead of the common
        /// value; the other is the S175 platform numbered 4368.
        /// </summary>
        [Export(typeof(IControllerPlatform))]
        static IControllerPlatform m_LinuxUPAxon_S155_Platform = new ResourcePlatform(
                                                                            PlatformId.UniPi,
                                                                            4144,
                                                                            "config.param.UniPiWifiSecondEth",
                                                                            m_RtImageFilename,
                                                                            "up_axon_s155",
                                                                            "rpi",
                                                                            Assembly.GetExecutingAssembly());

        /// <summary>
        /// Passes "config.param.UniPiWifiLte". Its number, 4320, is far from its neighbours (4144
        /// above, 4368 below), so numbers in this group are not assigned in declaration order.
        /// </summary>
        [Export(typeof(IControllerPlatform))]
        static IControllerPlatform m_LinuxUPAxon_S165_Platform = new ResourcePlatform(
                                                                            PlatformId.UniPi,
                                                                            4320,
                                                                            "config.param.UniPiWifiLte",
                                                                            m_RtImageFilename,
                                                                            "up_axon_s165",
                                                                            "rpi",
                                                                            Assembly.GetExecutingAssembly());

        /// <summary>
        /// The second "config.param.UniPiWifiSecondEth" platform, numbered 4368.
        /// </summary>
        [Export(typeof(IControllerPlatform))]
        static IControllerPlatform m_LinuxUPAxon_S175_Platform = new ResourcePlatform(
                                                                            PlatformId.UniPi,
                                                                            4368,
                                                                            "config.param.UniPiWifiSecondEth",
                                                                            m_RtImageFilename,
                                                                            "up_axon_s175",
                                                                            "rpi",
                                                                            Assembly.GetExecutingAssembly());

        /// <summary>
        /// Numbered 4160, continuing the run in steps of 16 that began with 4112 and 4128, while
        /// S165 and S175 sit outside it.
        /// </summary>
        [Export(typeof(IControllerPlatform))]
        static IControllerPlatform m_LinuxUPAxon_S205_Platform = new ResourcePlatform(
                                                                            PlatformId.UniPi,
                                                                            4160,
                                                                            "config.param.UniPiWifi",
                                                                            m_RtImageFilename,
                                                                            "up_axon_s205",
                                                                            "rpi",
                                                                            Assembly.GetExecutingAssembly());

        /// <summary>
        /// Numbered 4176, with the common configuration value and key "up_axon_s215".
        /// </summary>
        [Export(typeof(IControllerPlatform))]
        static IControllerPlatform m_LinuxUPAxon_S215_Platform = new ResourcePlatform(
                                                                            PlatformId.UniPi,
                                                                            4176,
                                                                            "config.param.UniPiWifi",
                                                                            m_RtImageFilename,
                                                                            "up_axon_s215",
                                                                            "rpi",
                                                                            Assembly.GetExecutingAssembly());

        /// <summary>
        /// Numbered 4192, key "up_axon_s505".
        /// </summary>
        [Export(typeof(IControllerPlatform))]
        static IControllerPlatform m_LinuxUPAxon_S505_Platform = new ResourcePlatform(
                                                                            PlatformId.UniPi,
                                                                            4192,
                                                                            "config.param.UniPiWifi",
                                                                            m_RtImageFilename,
                                                                            "up_axon_s505",
                                                                            "rpi",
                                                                            Assembly.GetExecutingAssembly());

        /// <summary>
        /// Numbered 4208, key "up_axon_s515".
        /// </summary>
        [Export(typeof(IControllerPlatform))]
        static IControllerPlatform m_LinuxUPAxon_S515_Platform = new ResourcePlatform(
                                                                            PlatformId.UniPi,
                                                                            4208,
                                                                            "config.param.UniPiWifi",
                                                                            m_RtImageFilename,
                                                                            "up_axon_s515",
                                                                            "rpi",
                                                                            Assembly.GetExecutingAssembly());

        /// <summary>
        /// Numbered 4224, key "up_axon_s605".
        /// </summary>
        [Export(typeof(IControllerPlatform))]
        static IControllerPlatform m_LinuxUPAxon_S605_Platform = new ResourcePlatform(
                                                                            PlatformId.UniPi,
                                                                            4224,
                                                                            "config.param.UniPiWifi",
                                                                            m_RtImageFilename,
                                                                            "up_axon_s605",
                                                                            "rpi",
                                                                            Assembly.GetExecutingAssembly());

        /// <summary>
        /// Numbered 4240, key "up_axon_m205".
        /// </summary>
        [Export(typeof(IControllerPlatform))]
        static IControllerPlatform m_LinuxUPAxon_M205_Platform = new ResourcePlatform(
                                                                            PlatformId.UniPi,
                                                                            4240,
                                                                            "config.param.UniPiWifi",
                                                                            m_RtImageFilename,
                                                                            "up_axon_m205",
                                                                            "rpi",
                                                                            Assembly.GetExecutingAssembly());

        /// <summary>
        /// Passes "config.param.UniPiWifiLte" and is numbered 4336, outside the run of its
        /// neighbours 4240 and 4256.
        /// </summary>
        [Export(typeof(IControllerPlatform))]
        static IControllerPlatform m_LinuxUPAxon_M265_Platform = new ResourcePlatform(
                                                                            PlatformId.UniPi,
                                                                            4336,
                                                                            "config.param.UniPiWifiLte",
                                                                            m_RtImageFilename,
                                                                            "up_axon_m265",
                                                                            "rpi",
                                                                            Assembly.GetExecutingAssembly());

        /// <summary>
        /// Numbered 4256, resuming the run in steps of 16 after the M265 platform.
        /// </summary>
        [Export(typeof(IControllerPlatform))]
        static IControllerPlatform m_LinuxUPAxon_M505_Platform = new ResourcePlatform(
                                                                            PlatformId.UniPi,
                                                                            4256,
                                                                            "config.param.UniPiWifi",
                                                                            m_RtImageFilename,
                                                                            "up_axon_m505",
                                                                            "rpi",
                                                                            Assembly.GetExecutingAssembly());

        /// <summary>
        /// Numbered 4272, key "up_axon_m515".
        /// </summary>
        [Export(typeof(IControllerPlatform))]
        static IControllerPlatform m_LinuxUPAxon_M515_Platform = new ResourcePlatform(
                                                                            PlatformId.UniPi,
                                                                            4272,
                                                                            "config.param.UniPiWifi",
                                                                            m_RtImageFilename,
                                                                            "up_axon_m515",
                                                                            "rpi",
                                                                            Assembly.GetExecutingAssembly());

        /// <summary>
        /// Numbered 4384, one of the values above 4320 placed among the M platforms.
        /// </summary>
        [Export(typeof(IControllerPlatform))]
        static IControllerPlatform m_LinuxUPAxon_M525_Platform = new ResourcePlatform(
                                                                            PlatformId.UniPi,
                                                                            4384,
                                                                            "config.param.UniPiWifi",
                                                                            m_RtImageFilename,
                                                                            "up_axon_m525",
                                                                            "rpi",
                                                                            Assembly.GetExecutingAssembly());

        /// <summary>
        /// Numbered 4400, key "up_axon_m535".
        /// </summary>
        [Export(typeof(IControllerPlatform))]
        static IControllerPlatform m_LinuxUPAxon_M535_Platform = new ResourcePlatform(
                                                                            PlatformId.UniPi,
                                                                            4400,
                                                                            "config.param.UniPiWifi",
                                                                            m_RtImageFilename,
                                                                            "up_axon_m535",
                                                                            "rpi",
                                                                            Assembly.GetExecutingAssembly());

        /// <summary>
        /// The third "config.param.UniPiWifiLte" platform, numbered 4352.
        /// </summary>
        [Export(typeof(IControllerPlatform))]
        static IControllerPlatform m_LinuxUPAxon_M565_Platform = new ResourcePlatform(
                                                                            PlatformId.UniPi,
                                                                            4352,
                                                                            "config.param.UniPiWifiLte",
                                                                            m_RtImageFilename,
                                                                            "up_axon_m565",
                                                                            "rpi",
                                                                            Assembly.GetExecutingAssembly());

        /// <summary>
        /// Numbered 4288, key "up_axon_l205".
        /// </summary>
        [Export(typeof(IControllerPlatform))]
        static IControllerPlatform m_LinuxUPAxon_L205_Platform = new ResourcePlatform(
                                                                            PlatformId.UniPi,
                                                                            4288,
                                                                            "config.param.UniPiWifi",
                                                                            m_RtImageFilename,
                                                                            "up_axon_l205",
                                                                            "rpi",
                                                                            Assembly.GetExecutingAssembly());

        /// <summary>
        /// Numbered 4304, key "up_axon_l505".
        /// </summary>
        [Export(typeof(IControllerPlatform))]
        static IControllerPlatform m_LinuxUPAxon_L505_Platform = new ResourcePlatform(
                                                                            PlatformId.UniPi,
                                                                            4304,
                                                                            "config.param.UniPiWifi",
                                                                            m_RtImageFilename,
                                                                            "up_axon_l505",
                                                                            "rpi",
                                                                            Assembly.GetExecutingAssembly());

        /// <summary>
        /// Numbered 4416, the last platform declared in the class. It still comes before every
        /// prototype in the region below, so that region sees it built.
        /// </summary>
        [Export(typeof(IControllerPlatform))]
        static IControllerPlatform m_LinuxUPAxon_L525_Platform = new ResourcePlatform(
                                                                            PlatformId.UniPi,
                                                                            4416,
                                                                            "config.param.UniPiWifi",
                                                                            m_RtImageFilename,
                                                                            "up_axon_l525",
                                                                            "rpi",
                                                                            Assembly.GetExecutingAssembly());

        ///////////////////////////////////////
        // Prototypes for UniPi Axon
        ///////////////////////////////////////
        #region Unipi Axon prototypes
        //UniPi Axon
        [Export(typeof(IControllerPrototype))] static IControllerPrototype m_LinuxUPAxon_S105_Prototype = new UnipiAutoDevicePrototype(m_LinuxUPAxon_S105_PrototypeName, "Tcp", new[] { m_LinuxUPAxon_S105_PrototypeName }, new[] { m_LinuxUPAxon_S105_Platform });
        /// <summary>
        /// Same shape as the prototypes above: one name constant used twice, "Tcp", and a
        /// one-element array holding the S115 platform numbered 4128.
        /// </summary>
        [Export(typeof(IControllerPrototype))] static IControllerPrototype m_LinuxUPAxon_S115_Prototype = new UnipiAutoDevicePrototype(m_LinuxUPAxon_S115_PrototypeName, "Tcp", new[] { m_LinuxUPAxon_S115_PrototypeName }, new[] { m_LinuxUPAxon_S115_Platform });
        /// <summary>
        /// Wraps the S155 platform, one of the two with "config.param.UniPiWifiSecondEth".
        /// </summary>
        [Export(typeof(IControllerPrototype))] static IControllerPrototype m_LinuxUPAxon_S155_Prototype = new UnipiAutoDevicePrototype(m_LinuxUPAxon_S155_PrototypeName, "Tcp", new[] { m_LinuxUPAxon_S155_PrototypeName }, new[] { m_LinuxUPAxon_S155_Platform });
        /// <summary>
        /// Wraps the S165 platform numbered 4320, which uses "config.param.UniPiWifiLte".
        /// </summary>
        [Export(typeof(IControllerPrototype))] static IControllerPrototype m_LinuxUPAxon_S165_Prototype = new UnipiAutoDevicePrototype(m_LinuxUPAxon_S165_PrototypeName, "Tcp", new[] { m_LinuxUPAxon_S165_PrototypeName }, new[] { m_LinuxUPAxon_S165_Platform });
        /// <summary>
        /// Wraps the S175 platform numbered 4368.
        /// </summary>
        [Export(typeof(IControllerPrototype))] static IControllerPrototype m_LinuxUPAxon_S175_Prototype = new UnipiAutoDevicePrototype(m_LinuxUPAxon_S175_PrototypeName, "Tcp", new[] { m_LinuxUPAxon_S175_PrototypeName }, new[] { m_LinuxUPAxon_S175_Platform });
        /// <summary>
        /// Wraps the S205 platform numbered 4160.
        /// </summary>
        [Export(typeof(IControllerPrototype))] static IControllerPrototype m_LinuxUPAxon_S205_Prototype = new UnipiAutoDevicePrototype(m_LinuxUPAxon_S205_PrototypeName, "Tcp", new[] { m_LinuxUPAxon_S205_PrototypeName }, new[] { m_LinuxUPAxon_S205_Platform });
        /// <summary>
        /// Wraps the S215 platform numbered 4176.
        /// </summary>
        [Export(typeof(IControllerPrototype))] static IControllerPrototype m_LinuxUPAxon_S215_Prototype = new UnipiAutoDevicePrototype(m_LinuxUPAxon_S215_PrototypeName, "Tcp", new[] { m_LinuxUPAxon_S215_PrototypeName }, new[] { m_LinuxUPAxon_S215_Platform });
        /// <summary>
        /// Wraps the S505 platform numbered 4192.
        /// </summary>
        [Export(typeof(IControllerPrototype))] static IControllerPrototype m_LinuxUPAxon_S505_Prototype = new UnipiAutoDevicePrototype(m_LinuxUPAxon_S505_PrototypeName, "Tcp", new[] { m_LinuxUPAxon_S505_PrototypeName }, new[] { m_LinuxUPAxon_S505_Platform });
        /// <summary>
        /// Wraps the S515 platform numbered 4208.
        /// </summary>
        [Export(typeof(IControllerPrototype))] static IControllerPrototype m_LinuxUPAxon_S515_Prototype = new UnipiAutoDevicePrototype(m_LinuxUPAxon_S515_PrototypeName, "Tcp", new[] { m_LinuxUPAxon_S515_PrototypeName }, new[] { m_LinuxUPAxon_S515_Platform });
        /// <summary>
        /// Wraps the S605 platform numbered 4224.
        /// </summary>
        [Export(typeof(IControllerPrototype))] static IControllerPrototype m_LinuxUPAxon_S605_Prototype = new UnipiAutoDevicePrototype(m_LinuxUPAxon_S605_PrototypeName, "Tcp", new[] { m_LinuxUPAxon_S605_PrototypeName }, new[] { m_LinuxUPAxon_S605_Platform });
        /// <summary>
        /// Wraps the M205 platform numbered 4240.
        /// </summary>
        [Export(typeof(IControllerPrototype))] static IControllerPrototype m_LinuxUPAxon_M205_Prototype = new UnipiAutoDevicePrototype(m_LinuxUPAxon_M205_PrototypeName, "Tcp", new[] { m_LinuxUPAxon_M205_PrototypeName }, new[] { m_LinuxUPAxon_M205_Platform });
        /// <summary>
        /// Wraps the M265 platform numbered 4336, with the Lte configuration value.
        /// </summary>
        [Export(typeof(IControllerPrototype))] static IControllerPrototype m_LinuxUPAxon_M265_Prototype = new UnipiAutoDevicePrototype(m_LinuxUPAxon_M265_PrototypeName, "Tcp", new[] { m_LinuxUPAxon_M265_PrototypeName }, new[] { m_LinuxUPAxon_M265_Platform });
        /// <summary>
        /// Wraps the M505 platform numbered 4256.
        /// </summary>
        [Export(typeof(IControllerPrototype))] static IControllerPrototype m_LinuxUPAxon_M505_Prototype = new UnipiAutoDevicePrototype(m_LinuxUPAxon_M505_PrototypeName, "Tcp", new[] { m_LinuxUPAxon_M505_PrototypeName }, new[] { m_LinuxUPAxon_M505_Platform });
        /// <summary>
        /// Wraps the M515 platform numbered 4272.
        /// </summary>
        [Export(typeof(IControllerPrototype))] static IControllerPrototype m_LinuxUPAxon_M515_Prototype = new UnipiAutoDevicePrototype(m_LinuxUPAxon_M515_PrototypeName, "Tcp", new[] { m_LinuxUPAxon_M515_PrototypeName }, new[] { m_LinuxUPAxon_M515_Platform });
        /// <summary>
        /// Wraps the M525 platform numbered 4384.
        /// </summary>
        [Export(typeof(IControllerPrototype))] static IControllerPrototype m_LinuxUPAxon_M525_Prototype = new UnipiAutoDevicePrototype(m_LinuxUPAxon_M525_PrototypeName, "Tcp", new[] { m_LinuxUPAxon_M525_PrototypeName }, new[] { m_LinuxUPAxon_M525_Platform });
        /// <summary>
        /// Wraps the M535 platform numbered 4400.
        /// </summary>
        [Export(typeof(IControllerPrototype))] static IControllerPrototype m_LinuxUPAxon_M535_Prototype = new UnipiAutoDevicePrototype(m_LinuxUPAxon_M535_PrototypeName, "Tcp", new[] { m_LinuxUPAxon_M535_PrototypeName }, new[] { m_LinuxUPAxon_M535_Platform });
        /// <summary>
        /// Wraps the M565 platform numbered 4352, the last of the three Lte platforms.
        /// </summary>
        [Export(typeof(IControllerPrototype))] static IControllerPrototype m_LinuxUPAxon_M565_Prototype = new UnipiAutoDevicePrototype(m_LinuxUPAxon_M565_PrototypeName, "Tcp", new[] { m_LinuxUPAxon_M565_PrototypeName }, new[] { m_LinuxUPAxon_M565_Platform });
        /// <summary>
        /// Wraps the L205 platform numbered 4288.
        /// </summary>
        [Export(typeof(IControllerPrototype))] static IControllerPrototype m_LinuxUPAxon_L205_Prototype = new UnipiAutoDevicePrototype(m_LinuxUPAxon_L205_PrototypeName, "Tcp", new[] { m_LinuxUPAxon_L205_PrototypeName }, new[] { m_LinuxUPAxon_L205_Platform });
        /// <summary>
        /// Wraps the L505 platform numbered 4304.
        /// </summary>
        [Export(typeof(IControllerPrototype))] static IControllerPrototype m_LinuxUPAxon_L505_Prototype = new UnipiAutoDevicePrototype(m_LinuxUPAxon_L505_PrototypeName, "Tcp", new[] { m_LinuxUPAxon_L505_PrototypeName }, new[] { m_LinuxUPAxon_L505_Platform });
        /// <summary>
        /// Last prototype in the class, wrapping the L525 platform numbered 4416. All nineteen
        /// platforms in this group are now each listed by exactly one prototype.
        /// </summary>
        [Export(typeof(IControllerPrototype))] static IControllerPrototype m_LinuxUPAxon_L525_Prototype = new UnipiAutoDevicePrototype(m_LinuxUPAxon_L525_PrototypeName, "Tcp", new[] { m_LinuxUPAxon_L525_PrototypeName }, new[] { m_LinuxUPAxon_L525_Platform });
        #endregion

        #endregion Controllers
    }
}
