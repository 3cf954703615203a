/*
 * Guid-keyed registry of project nodes under the root node. Projects are created on first access
 * through the indexer, checked with Exists without creating one, and dropped with RemoveProject;
 * all three take Lock. The detail line summarizes project statuses. Consolidation tolerates
 * failing projects on start but not on stop, and stop preparation can mark every project as
 * expected to be stopped.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Extensions.Logging;

namespace RALROVO.SCADA.Shared.Diagnostics
{
  public class DiagProjects : DiagBase
  {
    private Dictionary<Guid, DiagProject> m_Projects;
    private ILoggerFactory m_LoggerFactory;

    public DiagProjects(ILoggerFactory loggerFactory, DiagBase parent)
    : base(loggerFactory?.CreateLogger<DiagProjects>(), parent, "Projects", true)
    {
      this.m_LoggerFactory = loggerFactory;
      m_Projects = new Dictionary<Guid, DiagProject>();
    }

    public override string GetDiagId()
    {
      return Id.ToString();
    }

    protected override void AddDetailToStringBuilder(StringBuilder sb)
    {
      sb.AppendFormat("(Stats: {0})", this.GetProjectStats());
    }

    /// <summary>
    /// Reached only through AddToStringBuilder, which holds the shared Lock that the indexer and
    /// RemoveProject take too, so no project is added or removed during the report.
    /// </summary>
    protected override void AddChildrenToStringBuilder(StringBuilder sb, DiagSerializationParams serializationParams)
    {
      foreach (KeyValuePair<Guid, DiagProject> item in m_Projects)
      {
        if (!serializationParams.ProblemsOnly || item.Value.IsFailedOrWarn())
          item.Value.AddToStringBuilder(sb, serializationParams);
      }
    }

    /// <summary>
    /// Checks presence without the indexer's side effect of creating an entry.
    /// </summary>
    public bool Exists(Guid projectId)
    {
      lock (Lock)
        return m_Projects.ContainsKey(projectId);
    }

    /// <summary>
    /// Get-or-create under Lock: an unknown id adds a new project whose status and expected status
    /// are None.
    /// </summary>
    public DiagProject this[Guid projectId]
    {
      get
      {
        lock (Lock)
        {
          DiagProject result;
          if (!m_Projects.TryGetValue(projectId, out result))
          {
            result = new DiagProject(this.m_LoggerFactory, this, projectId);
            m_Projects.Add(projectId, result);
          }
          return result;
        }
      }
    }

    /// <summary>
    /// Removing an id that is not present does nothing.
    /// </summary>
    public void RemoveProject(Guid projectId)
    {
      lock (Lock)
        m_Projects.Remove(projectId);
    }

    protected DiagStatusStats GetProjectStats()
    {
      var stats = new DiagStatusStats();
      foreach (KeyValuePair<Guid, DiagProject> item in m_Projects)
      {
        stats.Add(item.Value.Status);
      }
      return stats;
    }

    /// <summary>
    /// A start request becomes StartedWithWarnings if any project is Starting, StartFailed or
    /// StartedWithWarnings, so one failing project never makes the whole set StartFailed. A stop
    /// request becomes StopFailed while any project is Stopping or StopFailed.
    /// </summary>
    protected override DiagStatusInfo ConsolidateStatus(DiagStatusInfo statusInfo)
    {
      switch (statusInfo.Status)
      {
        case DiagStatus.Started:
          var startingStats = GetProjectStats();
          if (startingStats[DiagStatus.Starting] + startingStats[DiagStatus.StartFailed] + startingStats[DiagStatus.StartedWithWarnings] > 0)
            statusInfo = new DiagStatusInfo(DiagStatus.StartedWithWarnings);
          break;
        case DiagStatus.Stopped:
          var stoppingStats = GetProjectStats();
          if (stoppingStats[DiagStatus.Stopping] + stoppingStats[DiagStatus.StopFailed] > 0)
            statusInfo = new DiagStatusInfo(DiagStatus.StopFailed);
          break;
      }
      return statusInfo;
    }

    /// <summary>
    /// On a full stop (onlyFailedNodes false), each project's ExpectedStatus is set to Stopped
    /// before it is prepared. When only failed nodes are prepared, expected statuses stay as they
    /// were.
    /// </summary>
    protected override void PrepareChildrenToStop(bool onlyFailedNodes)
    {
      foreach (KeyValuePair<Guid, DiagProject> item in m_Projects)
      {
        if (!onlyFailedNodes)
          item.Value.ExpectedStatus = DiagExpectedStatus.Stopped;
        item.Value.PrepareToStop(onlyFailedNodes);
      }
    }
  }
}
