
namespace RALROVO.SCADA.Shared
{
    /// <summary>
    /// Class for SCADA constants
    /// </summary>
    public static class SCADAConstants
    {
        /// <summary>
        /// Define the APIVersion
        /// </summary>
        public const string APIVersion = "1.0";

        /// <summary>
        /// Define the name for module ScadaAPI w/o extension
        /// </summary>
        public const string ShortName = "SCADA";

        /// <summary>
        /// Define the long name for ScadaAPI
        /// </summary>
        public const string LongName = "SCADA";
    }
}
