/*
 * Exports the UPC001 controller platform through MEF as an IControllerPlatform, so composition can
 * collect it alongside other platforms.
 */
using System.ComponentModel.Composition;
using System.Reflection;
using RALROVO.Drivers.SscpParser;

namespace RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel
{
    static class Platforms
    {
        /// <summary>
        /// The parameter tasks compare a controller's platform against this exact instance with
        /// object.Equals.
        /// </summary>
        [Export(typeof(IControllerPlatform))]
        public static IControllerPlatform m_Upc001 = new ResourcePlatform(
            PlatformId.Upc001,
            256,
            "config.param.upc",
            "upc001.bin",
            "upc001",
            "upc",
            Assembly.GetExecutingAssembly());
    }
}
