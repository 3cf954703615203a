/*
 * Registers a core under a display name and creates a PlanningCalendarForBasicTpg for the
 * DataPoint passed first; any other object there becomes null through the as cast.
 */
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins.DataPoints;

namespace RALROVO.SCADA.Data.AlvoTixDPCores
{
    public class PlanningCalendarForBasicTpgDescription : DPCoreDescription
    {
        public PlanningCalendarForBasicTpgDescription() : base("Planning calendar for Basic TPG")
        {
        }

        public override DPCore CreateInstance(params object[] creationParameters)
        {
            return new PlanningCalendarForBasicTpg(creationParameters[0] as DataPoint);
        }
    }
}
