/*
 * Diagnostic node for one plug-in, holding a phase and a nested DiagPlugins collection of
 * sub-plug-ins. The plug-in's own Started or Stopped status is pushed down to that collection, and
 * the collection's consolidated result decides whether the plug-in is downgraded. Its text report
 * adds sub-plug-in stats and lines when any exist. In XML the sub-plug-ins are written without a
 * wrapper element.
 */
using System.Text;
using System.Xml;
using Microsoft.Extensions.Logging;

namespace RALROVO.SCADA.Shared.Diagnostics
{
  /// <summary>
  /// Aliases share values, so a phase set as Running is stored and compared as Started, and the
  /// name printed for such a value may be any of the names sharing it.
  /// </summary>
  public enum DiagPluginPhase
  {
    None,
    Starting,
    Stopping,
    // names the server (292) and the plug-in sets use
    Prepared,
    Inited,
    Started,
    Eval,
    // the plug-ins' names for their sub-plugins' phases
    Precreated = None,
    NotRunning = None,
    Stopped = None,
    Running = Started,
    WorkAfterStart = Started,
    Active = Started,
    Ending = Stopping,
    DownCommands = Stopping,
  }

  public class DiagPlugin : DiagBase
  {
    /// <summary>
    /// Volatile, so reports read the latest phase written on another thread without taking Lock.
    /// </summary>
    public volatile DiagPluginPhase Phase;
    public readonly DiagPlugins SubPlugins;

    public DiagPlugin(ILoggerFactory loggerFactory, DiagBase parent, object id)
      : base(loggerFactory?.CreateLogger<DiagPlugin>(), parent, id, true)
    {
      this.Phase = DiagPluginPhase.None;
      // Created with skipInLog true, so DiagPlugins.AddBaseToResponse writes the sub-plug-ins
      // straight under this plug-in with no element of their own.
      this.SubPlugins = new DiagPlugins(loggerFactory, this, "SubPlugins", true);
    }

    public override string GetDiagId()
    {
      return string.Format("Plugin[{0}]", this.Id);
    }

    /// <summary>
    /// Gives text such as " (Phase: Started) (Stats: Started:2, StartFailed:1)"; the stats part is
    /// added only when sub-plug-ins exist.
    /// </summary>
    protected override void AddDetailToStringBuilder(StringBuilder sb)
    {
      sb.AppendFormat(" (Phase: {0})", this.Phase);
      if (this.SubPlugins.Count > 0)
      {
        sb.Append(" ");
        SubPlugins.AddDetailToStringBuilderPublic(sb);
      }
    }

    protected override void AddChildrenToStringBuilder(StringBuilder sb, DiagSerializationParams serializationParams)
    {
      if (this.SubPlugins.Count > 0)
      {
        if (!serializationParams.ProblemsOnly || SubPlugins.IsFailedOrWarn())
          this.SubPlugins.AddToStringBuilder(sb, serializationParams);
      }
    }

    protected override void PrepareChildrenToStop(bool onlyFailedNodes)
    {
      // A sub-plug-in collection that never received a status is left untouched.
      if (this.SubPlugins.Status != DiagStatus.None)
        this.SubPlugins.PrepareToStop(onlyFailedNodes);
    }

    /// <summary>
    /// Marks the sub-plug-in collection with the same Started or Stopped status. If it consolidates
    /// to anything else, this plug-in is downgraded to StartedWithWarnings or StopFailed. For
    /// example, one StartFailed sub-plug-in makes the collection StartedWithWarnings and so the
    /// plug-in StartedWithWarnings. With no sub-plug-ins all counts are zero and Started stands.
    /// </summary>
    protected override DiagStatusInfo ConsolidateStatus(DiagStatusInfo statusInfo)
    {
      switch (statusInfo.Status)
      {
        case DiagStatus.Started:
          this.SubPlugins.SetStatus(DiagStatus.Started, null, null);
          if (this.SubPlugins.Status != DiagStatus.Started)
            statusInfo = new DiagStatusInfo(DiagStatus.StartedWithWarnings);
          break;
        case DiagStatus.Stopped:
          this.SubPlugins.SetStatus(DiagStatus.Stopped, null, null);
          if (this.SubPlugins.Status != DiagStatus.Stopped)
            statusInfo = new DiagStatusInfo(DiagStatus.StopFailed);
          break;
      }
      return statusInfo;
    }

    protected override void AddChildrenToResponse(XmlTextWriter xml, DiagSerializationParams serializationParams)
    {
      if (this.SubPlugins.Count > 0)
        SubPlugins.AddBaseToResponse(xml, serializationParams);
    }

    protected override string GetUnluckyDetail()
    {
      return string.Format("Phase: {0}", this.Phase);
    }
  }
}
