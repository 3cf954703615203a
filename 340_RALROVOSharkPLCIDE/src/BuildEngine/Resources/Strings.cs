/*
 * Static properties for the build and deploy labels, each passing its English text through GT._ on
 * every read instead of caching a value, so a caller gets the lookup's current result each time.
 */
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.BuildEngine.Resources
{
    public static class Strings
    {
        public static string SelectControllersForDeploy => GT._("Select controllers for deploy");

        public static string Build => GT._("Build");

        public static string Deploy => GT._("Deploy");

        /// <summary>
        /// The property name is singular, but its text is the plural "Controllers".
        /// </summary>
        public static string Controller => GT._("Controllers");

        public static string SelectAll => GT._("Select All");

        public static string DeselectAll => GT._("Deselect All");

        public static string OnlineChanges => GT._("Online changes");

        public static string DeployWeb => GT._("Web");

        public static string DeployProgram => GT._("Program");

        public static string DeployGraphic => GT._("Graphic");

        public static string DeployTargetSpecific => GT._("Target Specific");

        public static string DeployLcd => GT._("LCD");

        /// <summary>
        /// The text is "Device Name", not just "Name".
        /// </summary>
        public static string Name => GT._("Device Name");

        public static string SelectDevicesForDeploy => GT._("Selected devices to deploy");

        public static string Device => GT._("Device");

        public static string Platform => GT._("Platform");
    }
}
