/*
 * Registers this data point core under a display name and creates a PlanningCalendarForAlvoTixTpg
 * for the DataPoint passed as the first creation parameter; any other object there becomes null
 * through the as cast.
 */
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins.DataPoints;

namespace RALROVO.SCADA.Data.AlvoTixDPCores
{
    public class PlanningCalendarForAlvoTixTpgDescription : DPCoreDescription
    {
        public PlanningCalendarForAlvoTixTpgDescription() : base("Planning calendar for AlvoTix TPG")
        {
        }

        public override DPCore CreateInstance(params object[] creationParameters)
        {
            return new PlanningCalendarForAlvoTixTpg(creationParameters[0] as DataPoint);
        }
    }
}
