/*
 * Leaf node for a datapoint's core part. Its id is always the "Core" group constant, so GetDiagId
 * yields "Core[Core]"; it adds no detail text and has no children to prepare.
 */
using System.Text;
using Microsoft.Extensions.Logging;

namespace RALROVO.SCADA.Shared.Diagnostics
{
  public class DiagDatapointCore : DiagBase
  {
    public DiagDatapointCore(ILoggerFactory loggerFactory, DiagBase parent)
      : base(loggerFactory?.CreateLogger<DiagDatapointCore>(), parent, DiagDatapoint.CoreGroup, true)
    {
    }

    public override string GetDiagId()
    {
      return string.Format("Core[{0}]", this.Id);
    }

    protected override void AddDetailToStringBuilder(StringBuilder sb)
    {
    }

    protected override void PrepareChildrenToStop(bool onlyFailedNodes)
    {
    }
  }
}
