/*
 * Represents one kernel-wide right as a permission item mapped case-insensitively onto a
 * KernelPermission value. It has three shared denied items and a list of their clones as
 * prototypes. Unlike the project and data-point items, a name that does not parse falls back to
 * KernelPermission.Nothing instead of throwing, both on construction and after deserialization.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Access.Control;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.License;

namespace RALROVO.SCADA.Shared.Kernel.Rights
{
  [SerializationGuid("90E84B27-FB30-4f4f-BAE1-A10A049C2645")]
  public class KernelPermissionItem: PermissionItem
  {
    protected static AutoLicenceCheck m_LicenceCheck = new AutoLicenceCheck();

    public static readonly IList<PermissionItem> AllAvailablePermissionItemPrototypes;
    public static readonly KernelPermissionItem OrganizeProjectsItem;
    public static readonly KernelPermissionItem EditKernelRightsItem;
    public static readonly KernelPermissionItem EditProjectBehaviorsItem;    

    private KernelPermission m_KernelPermission;

    static KernelPermissionItem()
    {
      OrganizeProjectsItem = new KernelPermissionItem(KernelPermission.OrganizeProjects, false);
      EditKernelRightsItem = new KernelPermissionItem(KernelPermission.EditKernelRights, false);
      EditProjectBehaviorsItem = new KernelPermissionItem(KernelPermission.EditProjectBehaviors, false);

      AllAvailablePermissionItemPrototypes = new List<PermissionItem>();      
      AllAvailablePermissionItemPrototypes.Add(OrganizeProjectsItem.DeepClone());
      AllAvailablePermissionItemPrototypes.Add(EditKernelRightsItem.DeepClone());
      AllAvailablePermissionItemPrototypes.Add(EditProjectBehaviorsItem.DeepClone());
    }

    /// <summary>
    /// Implicitly calls the base parameterless constructor; the permission stays at the enum
    /// default until ReadFrom.
    /// </summary>
    public KernelPermissionItem()
    {      
    }

    public KernelPermissionItem(string name, bool allow): base(name, allow)
    {
      try
      {
        // Parsing ignores case, so "organizeprojects" maps to OrganizeProjects while Name keeps
        // the given spelling.
        m_KernelPermission = (KernelPermission)Enum.Parse(typeof(KernelPermission), name, true);        
      }
      catch
      {
        m_KernelPermission = KernelPermission.Nothing;
      }
    }

    public KernelPermissionItem(KernelPermission kernelPermission, bool allow): base(kernelPermission.ToString(), allow)
    {
      m_KernelPermission = kernelPermission;        
    }

    /// <summary>
    /// Two items that both fell back to Nothing compare equal, whatever their names.
    /// </summary>
    public override bool EqualsButOmittingAllowFlag(PermissionItem anotherItem)
    {
      KernelPermissionItem anotherKernelItem = anotherItem as KernelPermissionItem;
      return
        anotherKernelItem != null &&
        m_KernelPermission == anotherKernelItem.m_KernelPermission;
    }

    /// <summary>
    /// The clone takes the enum's own spelling as its name, and carries over only the Allow flag
    /// besides.
    /// </summary>
    public override PermissionItem DeepClone()
    {
      return new KernelPermissionItem(m_KernelPermission, Allow);
    }

    #region IRalrovoSerializable Members

    public override Guid TypeId
    {
      get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
    }

    public override string DefaultName
    {
      get { return "kernelPermissionItem"; }
    }

    /// <summary>
    /// The base read fills Name first; the enum is then re-derived with the same fallback as the
    /// name constructor.
    /// </summary>
    public override void ReadFrom(IReader reader)
    {
      base.ReadFrom(reader);

      try
      {
        m_KernelPermission = (KernelPermission)Enum.Parse(typeof(KernelPermission), this.Name, true);
      }
      catch
      {
        m_KernelPermission = KernelPermission.Nothing;
      }
    }

    #endregion
  }
}
