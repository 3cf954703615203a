/*
 * Represents one chart access right (view, edit or delete) as a serializable permission item whose
 * name and enum value stay in step. A static constructor builds the three shared items and a list
 * of separate clones of them to serve as prototypes. Items built from a name, or read from
 * storage, parse that name into the enum without regard to case. Unknown names are logged instead
 * of thrown.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Access.Control;
using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Serialization;
using Microsoft.Extensions.Logging;

namespace RALROVO.SCADA.Shared.History.Chart.Rights
{
  [SerializationGuid("85554E8F-BF70-4753-8C06-C7362A0F719C")]
  public class ChartPermissionItem : PermissionItem, IExternalPermissionItem
  {
    public static readonly IList<PermissionItem> AllAvailablePermissionItemPrototypes;

    public static readonly ChartPermissionItem ViewChartItem;
    public static readonly ChartPermissionItem EditChartItem;
    public static readonly ChartPermissionItem DeleteChartItem;

    static ChartPermissionItem()
    {
      ViewChartItem = new ChartPermissionItem(ChartPermission.View, false);
      EditChartItem = new ChartPermissionItem(ChartPermission.Edit, false);
      DeleteChartItem = new ChartPermissionItem(ChartPermission.Delete, false);

      // The prototypes are deep clones, so changing the Allow flag on a prototype does not reach
      // the shared static items.
      AllAvailablePermissionItemPrototypes = new List<PermissionItem>();
      AllAvailablePermissionItemPrototypes.Add(ViewChartItem.DeepClone());
      AllAvailablePermissionItemPrototypes.Add(EditChartItem.DeepClone());
      AllAvailablePermissionItemPrototypes.Add(DeleteChartItem.DeepClone());
    }


    private ChartPermission m_ChartPermission;
    private ILogger m_Logger;
    private Object m_LoggerLock = new object();

    public ChartPermissionItem() : base(string.Empty, false) { }
    public ChartPermissionItem(string name, bool allow) : base(name, allow) { this.SetChartPermission(name); }
    public ChartPermissionItem(ChartPermission ChartPermission, bool allow) : base(ChartPermission.ToString(), allow) { m_ChartPermission = ChartPermission; }

    /// <summary>
    /// If parsing fails, m_ChartPermission keeps its previous value, which for a new item is the
    /// enum's default. The logger is created lazily under the lock. If no factory exists, nothing
    /// is logged and creation is tried again on the next failure.
    /// </summary>
    private void SetChartPermission(string name)
    {
      try
      {
        m_ChartPermission = (ChartPermission)Enum.Parse(typeof(ChartPermission), name, true);
      }
      catch
      {
        lock (m_LoggerLock)
        {
          if (m_Logger == null)
            m_Logger = ScadaServerTraceSource.LoggerFactory?.CreateLogger<ChartPermissionItem>();
          m_Logger?.LogError("Unknown ChartPermission '{0}' ignored.", name);
        }
      }
    }

    /// <summary>
    /// Only the enum values are compared, so a View item with Allow true matches one with Allow
    /// false, and an item of any other type never matches.
    /// </summary>
    public override bool EqualsButOmittingAllowFlag(PermissionItem anotherItem)
    {
      ChartPermissionItem anotherPermissionItem = anotherItem as ChartPermissionItem;
      return anotherPermissionItem != null && m_ChartPermission == anotherPermissionItem.m_ChartPermission;
    }

    /// <summary>
    /// Creates a deep copy of item
    /// </summary>
    public override PermissionItem DeepClone()
    {
      // The clone is rebuilt from the enum and the Allow flag only, so ExternalPermissionInfo is
      // not carried over.
      return new ChartPermissionItem(m_ChartPermission, base.Allow);
    }

    public override Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); } }

    public override string DefaultName { get { return "ChartPermissionItem"; } }

    public override void ReadFrom(IReader reader)
    {
      // The base read must come first because the enum is parsed from the name it restores.
      base.ReadFrom(reader);
      this.SetChartPermission(base.Name);
    }

    #region IExternalPermissionItem Members

    public ExternalPermissionInfo ExternalPermissionInfo { get; set; }

    #endregion
  }
}
