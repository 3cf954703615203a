/*
 * Registers the planning-calendar-for-basic-TPG core under a display name, and CreateInstance
 * builds a PlanningCalendarForBasicTpg for the DataPoint given as the first creation parameter.
 */
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using RALROVO.SCADA.Data.CommunicationDPProperties.ConnectionProperties;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.ExternalApplications;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Plugins.DataPoints;

namespace RALROVO.SCADA.Data.AlvoTixDPCores
{
    /// <summary>
    /// Description of the planning calendar core for basic TPG.
    /// </summary>
    public class PlanningCalendarForBasicTpgDescription : DPCoreDescription
    {
        public PlanningCalendarForBasicTpgDescription()
            : base("Planning calendar for Basic TPG")
        {

        }

        #region override

        /// <summary>
        /// Create instance of module.
        /// </summary>
        public override DPCore CreateInstance(params object[] creationParameters)
        {
            // The first parameter is cast with as, so anything that is not a DataPoint reaches the
            // constructor as null.
            return new PlanningCalendarForBasicTpg(creationParameters[0] as DataPoint);
        }
        #endregion
    }
}
