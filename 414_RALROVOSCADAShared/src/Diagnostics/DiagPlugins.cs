/*
 * Name-keyed collection of plug-in nodes, used for a project's plug-in groups and for a plug-in's
 * sub-plug-ins. Entries are created on first access through the indexer, counted under Lock and
 * summarized as status stats. Consolidation tolerates failing plug-ins on start, downgrading only
 * to warnings, but any unfinished or failed plug-in fails a stop. With skipInLog set, the
 * collection leaves no element of its own in the XML response.
 */
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Microsoft.Extensions.Logging;

namespace RALROVO.SCADA.Shared.Diagnostics
{
  public class DiagPlugins : DiagBase
  {
    private readonly Dictionary<string, DiagPlugin> m_Plugins;
    /// <summary>
    /// Set only in the constructor; when true, the XML response holds the plug-ins without this
    /// collection's own element.
    /// </summary>
    private bool m_SkipInLog;
    private ILoggerFactory m_LoggerFactory;

    public DiagPlugins(ILoggerFactory loggerFactory, DiagBase parent, object id, bool skipInLog = false)
    :base(loggerFactory?.CreateLogger<DiagPlugins>(), parent, id, true)
    {
      this.m_LoggerFactory = loggerFactory;
      this.m_Plugins = new Dictionary<string, DiagPlugin>();
      this.m_SkipInLog = skipInLog;
    }

    public override string GetDiagId()
    {
      return Id.ToString();
    }

    protected override void AddDetailToStringBuilder(StringBuilder sb)
    {
      sb.AppendFormat("(Stats: {0})", this.GetPluginsStats());
    }

    /// <summary>
    /// Exposes the protected stats text so DiagPlugin can add its sub-plug-ins' summary to its own
    /// detail line.
    /// </summary>
    public void AddDetailToStringBuilderPublic(StringBuilder sb)
    {
      this.AddDetailToStringBuilder(sb);
    }

    public int Count
    {
      get { lock (Lock) return this.m_Plugins.Count; }
    }

    protected override void AddChildrenToStringBuilder(StringBuilder sb, DiagSerializationParams serializationParams)
    {
      foreach (KeyValuePair<string, DiagPlugin> item in m_Plugins)
      {
        if (!serializationParams.ProblemsOnly || item.Value.IsFailedOrWarn())
          item.Value.AddToStringBuilder(sb, serializationParams);
      }
    }

    internal override void AddToStringBuilder(StringBuilder sb, DiagSerializationParams serializationParams)
    {
      this.AddToStringBuilderInternal(sb, serializationParams);
    }

    /// <summary>
    /// Get-or-create under Lock. Names use the dictionary's default case-sensitive comparison, so
    /// "Core" and "core" become two plug-ins, and a null name throws ArgumentNullException.
    /// </summary>
    public DiagPlugin this[string name]
    {
      get
      {
        lock (Lock)
        {
          DiagPlugin result;
          if (!m_Plugins.TryGetValue(name, out result))
          {
            result = new DiagPlugin(this.m_LoggerFactory, this, name);
            m_Plugins.Add(name, result);
          }
          return result;
        }
      }
    }

    protected DiagStatusStats GetPluginsStats()
    {
      var stats = new DiagStatusStats();
      foreach (KeyValuePair<string, DiagPlugin> item in m_Plugins)
      {
        stats.Add(item.Value.Status);
      }
      return stats;
    }

    /// <summary>
    /// A start request becomes StartedWithWarnings if any plug-in is Starting, StartFailed or
    /// StartedWithWarnings. For example, 4 Started and 1 StartFailed gives StartedWithWarnings,
    /// never StartFailed.
    /// </summary>
    protected override DiagStatusInfo ConsolidateStatus(DiagStatusInfo statusInfo)
    {
      switch (statusInfo.Status)
      {
        case DiagStatus.Started:
          var startingStats = GetPluginsStats();
          if (startingStats[DiagStatus.Starting] + startingStats[DiagStatus.StartFailed] + startingStats[DiagStatus.StartedWithWarnings] > 0)
            statusInfo = new DiagStatusInfo(DiagStatus.StartedWithWarnings);
          break;
        // A stop request becomes StopFailed while any plug-in is still Stopping or StopFailed.
        case DiagStatus.Stopped:
          var stoppingStats = GetPluginsStats();
          if (stoppingStats[DiagStatus.Stopping] + stoppingStats[DiagStatus.StopFailed] > 0)
            statusInfo = new DiagStatusInfo(DiagStatus.StopFailed);
          break;
      }
      return statusInfo;
    }

    protected override void PrepareChildrenToStop(bool onlyFailedNodes)
    {
      foreach (KeyValuePair<string, DiagPlugin> item in m_Plugins)
      {
        item.Value.PrepareToStop(onlyFailedNodes);
      }

    }

    /// <summary>
    /// Holds Lock for the whole write, so the indexer cannot add a plug-in while
    /// AddChildrenToResponse enumerates the dictionary.
    /// </summary>
    public override void AddBaseToResponse(XmlTextWriter xml, DiagSerializationParams serializationParams)
    {
      lock (Lock)
      {
        if (m_SkipInLog)
          this.AddChildrenToResponse(xml, serializationParams);
        else
          base.AddBaseToResponse(xml, serializationParams);
      }
    }

    protected override void AddChildrenToResponse(XmlTextWriter xml, DiagSerializationParams serializationParams)
    {
      foreach (KeyValuePair<string, DiagPlugin> item in m_Plugins)
      {
        if (!serializationParams.ProblemsOnly || item.Value.IsFailedOrWarn())
          item.Value.AddBaseToResponse(xml, serializationParams);
      }
    }
  }
}
