/*
 * Root diagnostic node with no parent, owning the project registry and a cancellation time. Its
 * start or stop status is downgraded whenever the registry has not reached the same state. Stop
 * preparation is passed down to the registry.
 */
using System;
using System.Text;
using Microsoft.Extensions.Logging;

namespace RALROVO.SCADA.Shared.Diagnostics
{
  public class DiagScada : DiagBase, IDiagCancelation
  {
    private DiagProjects m_Projects;
    /// <summary>
    /// Read without Lock; the field is assigned only in the constructor.
    /// </summary>
    public DiagProjects Projects
    {
      get { return this.m_Projects; }
    }

    private DateTime? m_CancelAfter;
    public DateTime? CancelAfter
    {
      get { lock (Lock) { return this.m_CancelAfter; } }
      set { lock (Lock) { this.m_CancelAfter = value; } }
    }

    public DiagScada(ILoggerFactory loggerFactory, object id)
      : base(loggerFactory?.CreateLogger<DiagScada>(), null, id, true)
    {
      this.m_Projects = new DiagProjects(loggerFactory, this);
    }

    public override string GetDiagId()
    {
      return this.Id.ToString();
    }

    protected override void AddChildrenToStringBuilder(StringBuilder sb, DiagSerializationParams serializationParams)
    {
      if (!serializationParams.ProblemsOnly || this.m_Projects.IsFailedOrWarn())
        this.m_Projects.AddToStringBuilder(sb, serializationParams);
    }

    /// <summary>
    /// A Started request with projects at StartedWithWarnings returns StartedWithWarnings; a
    /// Stopped request with projects not Stopped returns StopFailed.
    /// </summary>
    protected override DiagStatusInfo ConsolidateStatus(DiagStatusInfo statusInfo)
    {
      switch (statusInfo.Status)
      {
        case DiagStatus.Started:
          if (this.m_Projects.Status != DiagStatus.Started)
            return new DiagStatusInfo(DiagStatus.StartedWithWarnings);
          break;
        case DiagStatus.Stopped:
          if (this.m_Projects.Status != DiagStatus.Stopped)
            return new DiagStatusInfo(DiagStatus.StopFailed);
          break;
      }
      return statusInfo;
    }

    protected override void PrepareChildrenToStop(bool onlyFailedNodes)
    {
      this.m_Projects.PrepareToStop(onlyFailedNodes);
    }
  }
}
