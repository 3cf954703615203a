/*
 * Collects the datapoint nodes of one project, keyed by Guid and created on first access. Its
 * detail line counts how many datapoints sit in each status. Its children are written to the text
 * and XML reports, limited to problem nodes when ProblemsOnly is set. Status consolidation judges
 * a start or stop request against the datapoints' current statuses, and stop preparation is passed
 * to every datapoint.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Microsoft.Extensions.Logging;

namespace RALROVO.SCADA.Shared.Diagnostics
{
  public class DiagDatapoints : DiagBase
  {
    private Dictionary<Guid, DiagDatapoint> m_Datapoints;
    /// <summary>
    /// Kept so that datapoints created later by the indexer get loggers from the same factory.
    /// </summary>
    private ILoggerFactory m_LoggerFActory;

    public DiagDatapoints(ILoggerFactory loggerFactory, DiagBase parent)
      : base(loggerFactory?.CreateLogger<DiagDatapoints>(), parent, "Datapoints", true)
    {
      this.m_LoggerFActory = loggerFactory;
      this.m_Datapoints = new Dictionary<Guid, DiagDatapoint>();
    }

    public override string GetDiagId()
    {
      return Id.ToString();
    }

    protected override void AddDetailToStringBuilder(StringBuilder sb)
    {
      sb.AppendFormat("(Stats: {0})", this.GetDatapointsStats());
    }

    protected override void AddChildrenToStringBuilder(StringBuilder sb, DiagSerializationParams serializationParams)
    {
      foreach (KeyValuePair<Guid, DiagDatapoint> item in this.m_Datapoints)
      {
        // With ProblemsOnly set, only datapoints that are failed or carry warnings are written.
        if (!serializationParams.ProblemsOnly || item.Value.IsFailedOrWarn())
          item.Value.AddToStringBuilder(sb, serializationParams);
      }
    }

    /// <summary>
    /// Get-or-create under Lock: reading an unknown id adds a new DiagDatapoint with phase None, so
    /// a lookup never returns null and cannot be used to test for presence.
    /// </summary>
    public DiagDatapoint this[Guid dpId]
    {
      get
      {
        lock (Lock)
        {
          DiagDatapoint result;
          if (!this.m_Datapoints.TryGetValue(dpId, out result))
          {
            result = new DiagDatapoint(this.m_LoggerFActory, this, dpId);
            this.m_Datapoints.Add(dpId, result);
          }
          return result;
        }
      }
    }

    /// <summary>
    /// Starts from a DiagStatusStats with every status at 0, so indexing any status never throws
    /// and an empty collection yields all zeros.
    /// </summary>
    protected DiagStatusStats GetDatapointsStats()
    {
      var stats = new DiagStatusStats();
      foreach (KeyValuePair<Guid, DiagDatapoint> item in this.m_Datapoints)
      {
        stats.Add(item.Value.Status);
      }
      return stats;
    }

    /// <summary>
    /// A start request becomes StartFailed if any datapoint is still Starting or StartFailed,
    /// otherwise StartedWithWarnings if any has warnings. For example, 9 Started and 1 Starting
    /// gives StartFailed. This is stricter than DiagPlugins, where such plug-ins only cause
    /// warnings, and with no datapoints the requested status stands.
    /// </summary>
    protected override DiagStatusInfo ConsolidateStatus(DiagStatusInfo statusInfo)
    {
      switch (statusInfo.Status)
      {
        case DiagStatus.Started:
          var startingStats = GetDatapointsStats();
          if (startingStats[DiagStatus.Starting] + startingStats[DiagStatus.StartFailed] > 0)
            statusInfo = new DiagStatusInfo(DiagStatus.StartFailed);
          else if (startingStats[DiagStatus.StartedWithWarnings] > 0)
            statusInfo = new DiagStatusInfo(DiagStatus.StartedWithWarnings);
          break;
        // A stop request becomes StopFailed while any datapoint is still Stopping or StopFailed.
        case DiagStatus.Stopped:
          var stoppingStats = GetDatapointsStats();
          if (stoppingStats[DiagStatus.Stopping] + stoppingStats[DiagStatus.StopFailed] > 0)
            statusInfo = new DiagStatusInfo(DiagStatus.StopFailed);
          break;
      }
      return statusInfo;
    }

    protected override void PrepareChildrenToStop(bool onlyFailedNodes)
    {
      foreach (KeyValuePair<Guid, DiagDatapoint> item in this.m_Datapoints)
      {
        item.Value.PrepareToStop(onlyFailedNodes);
      }
    }

    protected override void AddChildrenToResponse(XmlTextWriter xml, DiagSerializationParams serializationParams)
    {
      foreach (KeyValuePair<Guid, DiagDatapoint> item in this.m_Datapoints)
      {
        if (!serializationParams.ProblemsOnly || item.Value.IsFailedOrWarn())
          item.Value.AddBaseToResponse(xml, serializationParams);
      }
    }
  }
}
