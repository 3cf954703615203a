/*
 * Registers the Rt2 Alarm core and builds Rt2Alarm instances from the first creation parameter
 * cast to DataPoint, or null if the cast fails.
 */
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins.DataPoints;

namespace RALROVO.SCADA.Data.AlvoTixDPCores
{
  public class Rt2AlarmDescription : DPCoreDescription
  {
    public Rt2AlarmDescription()
      : base("Rt2 Alarm")
    { }

    public override DPCore CreateInstance(params object[] creationParameters)
    {
      return new Rt2Alarm(creationParameters[0] as DataPoint);
    }
  }
}
