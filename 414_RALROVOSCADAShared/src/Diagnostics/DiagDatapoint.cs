/*
 * Diagnostic node for one datapoint. It keeps a lifecycle phase next to the status held by
 * DiagBase and renders both into the text report. It adds no child nodes to the text or XML
 * output. AlarmGroup and CoreGroup are the fixed ids of DiagDatapointAlarm and DiagDatapointCore.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using Microsoft.Extensions.Logging;

namespace RALROVO.SCADA.Shared.Diagnostics
{
  public enum DiagDatapointPhase
  {
    None,
    Starting,
    Stopping,
    // names the server (292) and the plug-in sets use
    StartInitializationPhase,
    StartPhase,
    Stopped,
  }

  public class DiagDatapoint : DiagBase
  {
    /// <summary>
    /// Public, non-volatile field that starts at None; both the detail text and GetUnluckyDetail
    /// print it.
    /// </summary>
    public DiagDatapointPhase Phase;

    public const string ValuePropertyGroup = "ValueProperty";
    public const string ActionPropertyGroup = "ActionProperty";
    public const string CoreGroup = "Core";
    public const string AlarmGroup = "Alarm";

    public DiagDatapoint(ILoggerFactory loggerFactory, DiagBase parent, object id)
      : base(loggerFactory?.CreateLogger<DiagDatapoint>(), parent, id, true)
    {
      this.Phase = DiagDatapointPhase.None;
    }

    public override string GetDiagId()
    {
      return string.Format("DP[{0}]", this.Id);
    }

    /// <summary>
    /// Builds text such as "(Phase: StartPhase, Items(Started: 3, Warnings: 1, Errors: 0))". Item
    /// counts appear only for the four settled statuses below, and each null list from DiagBase
    /// counts as 0.
    /// </summary>
    protected override void AddDetailToStringBuilder(StringBuilder sb)
    {
      sb.AppendFormat("(Phase: {0}", this.Phase);
      switch (this.Status)
      {
        case DiagStatus.Started:
        case DiagStatus.StartedWithWarnings:
        case DiagStatus.StartFailed:
        case DiagStatus.Stopped:
          sb.AppendFormat(", Items(Started: {0}, Warnings: {1}, Errors: {2})",
            (this.m_StartedSubItems == null) ? 0 : this.m_StartedSubItems.Count,
            (this.m_Warnings == null) ? 0 : this.m_Warnings.Count,
            (this.m_Errors == null) ? 0 : this.m_Errors.Count);
          break;
      }
      sb.Append(")");
    }

    /// <summary>
    /// Empty: a datapoint adds no child lines to the text report.
    /// </summary>
    protected override void AddChildrenToStringBuilder(StringBuilder sb, DiagSerializationParams serializationParams)
    {
    }

    /// <summary>
    /// Empty: a datapoint writes no child elements to the XML response.
    /// </summary>
    protected override void AddChildrenToResponse(XmlTextWriter xml, DiagSerializationParams serializationParams)
    {
    }

    protected override string GetUnluckyDetail()
    {
      return string.Format("Phase: {0}", this.Phase);
    }
  }
}
