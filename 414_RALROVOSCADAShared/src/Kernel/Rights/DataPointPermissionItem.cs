/*
 * Represents one data-point right as a permission item whose name maps case-insensitively onto a
 * DataPointPermission value. A static constructor creates one shared, denied item per permission
 * and a prototype list of separate clones. Items are rebuilt from the enum when cloned and
 * re-derive it from Name after deserialization, so the name must be a valid member.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Access.Control;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.License;

namespace RALROVO.SCADA.Shared.Kernel.Rights
{
  [SerializationGuid("0C2C4339-C93A-4bda-AFD0-B74A4D2D40A8")]
  public class DataPointPermissionItem: PermissionItem, IExternalPermissionItem
  {
    protected static AutoLicenceCheck m_LicenceCheck = new AutoLicenceCheck();

    /// <summary>
    /// Holds clones, so changing a prototype's Allow leaves the named static items untouched.
    /// </summary>
    public static readonly IList<PermissionItem> AllAvailablePermissionItemPrototypes;
    public static readonly DataPointPermissionItem ViewDataPointItem;
    public static readonly DataPointPermissionItem UseActionPropertiesItem;
    public static readonly DataPointPermissionItem ExecuteAlarmActionsItem;
    public static readonly DataPointPermissionItem SetDataPointHistoryItem;
    public static readonly DataPointPermissionItem DeleteHistoryItem;

    private DataPointPermission m_DataPointPermission;

    static DataPointPermissionItem()
    {
      ViewDataPointItem = new DataPointPermissionItem(DataPointPermission.View, false);
      UseActionPropertiesItem = new DataPointPermissionItem(DataPointPermission.UseActionProperties, false);
      ExecuteAlarmActionsItem = new DataPointPermissionItem(DataPointPermission.ExecuteAlarmActions, false);
      SetDataPointHistoryItem = new DataPointPermissionItem(DataPointPermission.SetDataPointHistory, false);
      DeleteHistoryItem = new DataPointPermissionItem(DataPointPermission.DeleteHistory, false);

      AllAvailablePermissionItemPrototypes = new List<PermissionItem>();
      AllAvailablePermissionItemPrototypes.Add(ViewDataPointItem.DeepClone());
      AllAvailablePermissionItemPrototypes.Add(UseActionPropertiesItem.DeepClone());
      AllAvailablePermissionItemPrototypes.Add(ExecuteAlarmActionsItem.DeepClone());
      AllAvailablePermissionItemPrototypes.Add(SetDataPointHistoryItem.DeepClone());
      AllAvailablePermissionItemPrototypes.Add(DeleteHistoryItem.DeepClone());
    }

    /// <summary>
    /// Leaves the permission at the enum default until ReadFrom sets it from the deserialized name.
    /// </summary>
    public DataPointPermissionItem():
      base(string.Empty, false)
    {
    }

    public DataPointPermissionItem(string name,
      bool allow):
      base(name, allow)
    {
      SetDataPointPermission(name);
    }

    public DataPointPermissionItem(DataPointPermission dataPointPermission,
      bool allow):
      base(dataPointPermission.ToString(), allow)
    {
      m_DataPointPermission = dataPointPermission;
    }

    /// <summary>
    /// Any parse failure, including an empty or unknown name, is rethrown as a general Exception
    /// that quotes the name, and the original exception is dropped.
    /// </summary>
    private void SetDataPointPermission(string name)
    {
      try
      {
        m_DataPointPermission = (DataPointPermission)Enum.Parse(typeof(DataPointPermission), name, true);
      }
      catch
      {
        throw new Exception(string.Format("Unknown DataPointPermission '{0}'.", name));
      }
    }

    /// <summary>
    /// Compares only the permission value; a null item or an item of another type gives false.
    /// </summary>
    public override bool EqualsButOmittingAllowFlag(PermissionItem anotherItem)
    {
      DataPointPermissionItem anotherDataPointItem = anotherItem as DataPointPermissionItem;
      return
        anotherDataPointItem != null &&
        m_DataPointPermission == anotherDataPointItem.m_DataPointPermission;
    }

    /// <summary>
    /// Rebuilding from the enum normalizes the name, so an item made from "view" clones with the
    /// name "View". Only the permission and the Allow flag are carried over.
    /// </summary>
    public override PermissionItem DeepClone()
    {
      return new DataPointPermissionItem(m_DataPointPermission, Allow);
    }

    #region IRalrovoSerializable Members

    public override Guid TypeId
    {
      get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
    }

    public override string DefaultName
    {
      get { return "dataPointPermissionItem"; }
    }

    /// <summary>
    /// The base read sets Name, so the enum must be derived afterwards; an unknown name makes the
    /// read throw.
    /// </summary>
    public override void ReadFrom(IReader reader)
    {
      base.ReadFrom(reader);

      SetDataPointPermission(this.Name);    
    }

    #endregion

    /// <summary>
    /// Produces text such as "View - not allowed".
    /// </summary>
    public override string ToString()
    {
      return string.Format("{0} - {1}", Name, Allow ? "allowed" : "not allowed");
    }




    public ExternalPermissionInfo ExternalPermissionInfo
    {
      get;
      set;        
    }
  }
}
