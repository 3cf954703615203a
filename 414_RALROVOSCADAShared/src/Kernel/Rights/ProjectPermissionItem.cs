/*
 * Represents one project right as a permission item mapped case-insensitively onto a
 * ProjectPermission value, and offers static checks that ask a rights table about a project. A
 * static constructor builds six shared items, all with Allow false, and a prototype list of their
 * clones. Names that do not parse throw both on construction and on deserialization. Clones are
 * rebuilt from the enum, which gives them its canonical name.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Access.Control;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.Data;
using RALROVO.Core.License;

namespace RALROVO.SCADA.Shared.Kernel.Rights
{
  [SerializationGuid("59422C36-CC07-4b73-8BE0-D8AD4E520596")]
  public class ProjectPermissionItem: PermissionItem, IExternalPermissionItem
  {
    protected static AutoLicenceCheck m_LicenceCheck = new AutoLicenceCheck();

    public static readonly IList<PermissionItem> AllAvailablePermissionItemPrototypes;
    public static readonly ProjectPermissionItem ViewProjectItem;
    public static readonly ProjectPermissionItem EditProjectItem;
    public static readonly ProjectPermissionItem DeleteProjectItem;
    public static readonly ProjectPermissionItem ViewInGenericTextViewProjectItem;
    public static readonly ProjectPermissionItem ViewInChartViewProjectItem;
    public static readonly ProjectPermissionItem AlarmSettingsProjectItem;

    private ProjectPermission m_ProjectPermission;

    /// <summary>
    /// Passes the shared EditProjectItem, whose Allow is false, as the item to look up, so the
    /// result comes entirely from rightsTable.PermissionGranted. The other two checks work the same
    /// way with their own shared items.
    /// </summary>
    public static bool EditProjectDataRightsCheck(Project project, GenericEffectiveRightsTable rightsTable)
    {            
      return rightsTable.PermissionGranted(project, EditProjectItem);
    }

    public static bool ViewProjectRightsCheck(Project project, GenericEffectiveRightsTable rightsTable)
    {
      return rightsTable.PermissionGranted(project, ViewProjectItem);
    }

    public static bool AlarmSettingsRightsCheck(Project project, GenericEffectiveRightsTable rightsTable)
    {
      return rightsTable.PermissionGranted(project, AlarmSettingsProjectItem);
    }

    /// <summary>
    /// The named fields are assigned before the list is filled, because each list entry is a clone
    /// of a field that must already be set.
    /// </summary>
    static ProjectPermissionItem()
    {
      ViewProjectItem = new ProjectPermissionItem(ProjectPermission.View, false);
      EditProjectItem = new ProjectPermissionItem(ProjectPermission.Edit, false);
      DeleteProjectItem = new ProjectPermissionItem(ProjectPermission.Delete, false);
      ViewInGenericTextViewProjectItem = new ProjectPermissionItem(ProjectPermission.ViewInGenericTextView, false);
      ViewInChartViewProjectItem = new ProjectPermissionItem(ProjectPermission.ViewInChartView, false);
      AlarmSettingsProjectItem = new ProjectPermissionItem(ProjectPermission.AlarmSettings, false);

      AllAvailablePermissionItemPrototypes = new List<PermissionItem>();
      AllAvailablePermissionItemPrototypes.Add(ViewProjectItem.DeepClone());
      AllAvailablePermissionItemPrototypes.Add(EditProjectItem.DeepClone());
      AllAvailablePermissionItemPrototypes.Add(DeleteProjectItem.DeepClone());
      AllAvailablePermissionItemPrototypes.Add(ViewInGenericTextViewProjectItem.DeepClone());
      AllAvailablePermissionItemPrototypes.Add(ViewInChartViewProjectItem.DeepClone());
      AllAvailablePermissionItemPrototypes.Add(AlarmSettingsProjectItem.DeepClone()); 

    }

    /// <summary>
    /// Leaves the permission at its enum default until ReadFrom sets it from the name.
    /// </summary>
    public ProjectPermissionItem():
      base(string.Empty, false)
    {
    }

    public ProjectPermissionItem(string name,
      bool allow):
      base(name, allow)
    {
      SetProjectPermission(name);
    }

    public ProjectPermissionItem(ProjectPermission projectPermission,
      bool allow):
      base(projectPermission.ToString(), allow)
    {
      m_ProjectPermission = projectPermission;
    }

    /// <summary>
    /// An unknown or empty name is rethrown as a general Exception that quotes it.
    /// </summary>
    private void SetProjectPermission(string name)
    {
      try
      {
        m_ProjectPermission = (ProjectPermission)Enum.Parse(typeof(ProjectPermission), name, true);
      }
      catch
      {
        throw new Exception(string.Format("Unknown ProjectPermission '{0}'.", name));
      }
    }

    /// <summary>
    /// Matches on the permission value alone; a null item or a different item type gives false.
    /// </summary>
    public override bool EqualsButOmittingAllowFlag(PermissionItem anotherItem)
    {
      ProjectPermissionItem anotherProjectItem = anotherItem as ProjectPermissionItem;
      return
        anotherProjectItem != null && 
        m_ProjectPermission == anotherProjectItem.m_ProjectPermission;
    }

    public override PermissionItem DeepClone()
    {
      return new ProjectPermissionItem(m_ProjectPermission, Allow);
    }



    /// <summary>
    /// Uses the enum rather than Name, giving for example "Project perm item: Edit - Deny" for a
    /// denied edit item.
    /// </summary>
    public override string ToString()
    {
      return string.Format("Project perm item: {0} - {1}", m_ProjectPermission, Allow ? "Allow" : "Deny");
    }

    #region IRalrovoSerializable Members

    public override Guid TypeId
    {
      get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
    }

    public override string DefaultName
    {
      get { return "projectPermissionItem"; }
    }

    /// <summary>
    /// Name comes from the base read, so the enum is derived after it; an unknown name aborts the
    /// read.
    /// </summary>
    public override void ReadFrom(IReader reader)
    {
      base.ReadFrom(reader);

      SetProjectPermission(this.Name);     
    }

    #endregion

    /// <summary>
    /// No constructor or DeepClone here sets it, so a clone starts with it unset.
    /// </summary>
    public ExternalPermissionInfo ExternalPermissionInfo
    {
      get;
      set;
    } 

  }
}
