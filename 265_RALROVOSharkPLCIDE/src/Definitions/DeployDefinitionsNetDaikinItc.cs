#pragma warning disable CA1707
namespace RALROVO.SharkPLC.IDE.Definitions
{
    /// <summary>
    /// Contiene le definizioni costanti del modulo RALROVO.SharkPLC.IDE.Definitions.Hw.NetDrivers.DaikinITc.
    /// </summary>
    public static class DeployDefinitionsNetDaikinItc
    {
        /// <summary>
        /// The executable image net driver DaikinITcSection version
        /// </summary>
        public const byte ExecutableImageNetDriverDaikinItcSectionVersion = 1;
    }
}
