/*
 * Defines the key and the single exported deploy platform for the LCD, tying it to the chardisplay
 * capability names so other code can find the platform by key.
 */
using System.ComponentModel.Composition;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel
{
    public static class DeployPlatformsHmiEditor
    {
        #region Platform Keys
        /// <summary>
        /// Tasks and exporter attributes use this key to look up the LCD platform.
        /// </summary>
        public const string LCDPlatformKey = "lcd";

        #endregion

        #region Platforms
        /// <summary>
        /// Platforma nahrávání pro LCD.
        /// </summary>
        [Export(typeof(DeployPlatform))]
        public static readonly DeployPlatform LCDPlatform = new DeployPlatform(LCDPlatformKey, GT._("LCD"), "capabilities.hmi.chardisplay", "capabilities.memory.chardisplay");

        #endregion

    }
}
