/*
 * Leaf node for a datapoint's alarm part. Its id is always the "Alarm" group constant, so
 * GetDiagId yields "Alarm[Alarm]"; it adds no detail text and has no children to prepare.
 */
using System.Text;
using Microsoft.Extensions.Logging;

namespace RALROVO.SCADA.Shared.Diagnostics
{
  public class DiagDatapointAlarm : DiagBase
  {
    public DiagDatapointAlarm(ILoggerFactory loggerFactory, DiagBase parent)
      : base(loggerFactory?.CreateLogger<DiagDatapointAlarm>(), parent, DiagDatapoint.AlarmGroup, true)
    {
    }

    public override string GetDiagId()
    {
      return string.Format("Alarm[{0}]", this.Id);
    }

    protected override void AddDetailToStringBuilder(StringBuilder sb)
    {
    }

    protected override void PrepareChildrenToStop(bool onlyFailedNodes)
    {
    }
  }
}
