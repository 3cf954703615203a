using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins.DataPoints;

namespace RALROVO.SCADA.Data.LegacyDPCores
{
    /// <summary>
    /// Description of datapoints core type "LegacyScript".
    /// </summary>
    public class LegacyScriptDescription : DPCoreDescription
    {
        /// <summary>
        /// Constructs a legacy script core description.
        /// </summary>
        public LegacyScriptDescription() : base("Legacy script")
        { }

        /// <summary>
        /// Creates an instance of LegacyScript.
        /// </summary>
        /// <param name="creationParameters">Parameter for creation process.</param>
        public override DPCore CreateInstance(params object[] creationParameters)
        {
            // The first creation parameter is expected to be the parent data point; any other type
            // passes null to the core.
            return new LegacyScript(creationParameters[0] as DataPoint);
        }
    }
}
