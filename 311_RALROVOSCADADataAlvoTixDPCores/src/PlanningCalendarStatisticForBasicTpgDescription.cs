/*
 * Registers the planning calendar statistic core under its display text and creates instances; a
 * first creation parameter that isn't a DataPoint is passed on as null.
 */
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins.DataPoints;

namespace RALROVO.SCADA.Data.AlvoTixDPCores
{
  public class PlanningCalendarStatisticForBasicTpgDescription : DPCoreDescription
  {
    public PlanningCalendarStatisticForBasicTpgDescription() : base("Statistic from planning calendar for Basic TPG")
    { }

    public override DPCore CreateInstance(params object[] creationParameters)
    {
      return new PlanningCalendarStatisticForBasicTpg(creationParameters[0] as DataPoint);
    }
  }
}
