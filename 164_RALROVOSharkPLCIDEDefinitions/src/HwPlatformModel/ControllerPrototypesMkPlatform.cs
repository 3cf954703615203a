/*
 * Builds controller prototypes and exports each one through MEF as IControllerPrototype. Each
 * prototype takes a device prototype id, a list holding that same id, and the Platforms fields it
 * accepts.
 */
using System.ComponentModel.Composition;

namespace RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel
{
    public static class ControllerPrototypesMkPlatform
    {
        /// <summary>
        /// This id is passed twice to its prototype: once as the name and once as the only entry of
        /// the id list.
        /// </summary>
        private const string D00292_DevicePrototype = "uPLC-Bus.D00292.1";
        private const string DMINIx2_DevicePrototype = "uPLC-Bus.DMINIx2.1";



        //-------------- Prototypes --------------------
        [Export(typeof(IControllerPrototype))]
        private static IControllerPrototype m_uPlcDminix2_Prototype = new ControllerAutoDevicePrototype(DMINIx2_DevicePrototype,
                new[] { DMINIx2_DevicePrototype },
                new[] { Platforms.uPlcDMINI02_Platform, Platforms.uPlcDMINI92_Platform });

        /// <summary>
        /// This prototype accepts only the D00292 platform, while the DMINIx2 prototype above
        /// accepts both the DMINI02 and DMINI92 platforms.
        /// </summary>
        [Export(typeof(IControllerPrototype))]
        private static IControllerPrototype m_uPlcD00292_Prototype = new ControllerAutoDevicePrototype(D00292_DevicePrototype,
                new[] { D00292_DevicePrototype },
                new[] { Platforms.uPlcD00292_Platform });

    }
}
