/*
 * Registers two controller platforms with the composition container so platform lookups can find
 * them. Both use the same platform id and parameter key and differ in the integer argument, script
 * name and two identifying strings.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using System.ComponentModel.Composition;
using System;
using RALROVO.Drivers.SscpParser;

namespace RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel
{
    /// <summary>
    /// The deploy and parameter tasks compare against m_Moxa_uc7112plus_Platform, so renaming or
    /// replacing that field changes which controllers those tasks treat specially.
    /// </summary>
    static class Platforms
    {
        /// <summary>
        /// The Export attribute makes each static field an IControllerPlatform part, so adding a
        /// field here adds one more discoverable platform.
        /// </summary>
        [Export(typeof(IControllerPlatform))]
        public static IControllerPlatform m_CaldelioFentevo_320_Platform = new ResourcePlatform(PlatformId.MOXA_UC7112PLUS, (Int32)1, "config.param.moxa_uc7112plus", "mervisrt.dmcmp.sh", "domatcomap_320", "domatcomap", System.Reflection.Assembly.GetExecutingAssembly());
        [Export(typeof(IControllerPlatform))]
        public static IControllerPlatform m_Moxa_uc7112plus_Platform = new ResourcePlatform(PlatformId.MOXA_UC7112PLUS, (Int32)0, "config.param.moxa_uc7112plus", "mervisrt.moxa.sh", "moxa_uc7112plus", "moxa", System.Reflection.Assembly.GetExecutingAssembly());
          
    }
}
