using System;
using System.Collections.Generic;
using RALROVO.Core.Common;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Access.Control;

namespace RALROVO.SCADA.Shared.Kernel.Rights
{
    /// <summary>
    /// Represents a permission item for the SCADA kernel.
    /// </summary>
    [SerializationGuid("90E84B27-FB30-4f4f-BAE1-A10A049C2645")]
	public class KernelPermissionItem : PermissionItem
	{
		/// <summary>
		/// Returns all available permission item prototypes (static field).
		/// </summary>
		public static readonly IList<PermissionItem> AllAvailablePermissionItemPrototypes;

		/// <summary>
		/// Permission for organizing of the projects (list of projects new, edit, delete etc.) 
		/// </summary>
		public static readonly KernelPermissionItem OrganizeProjectsItem;

		/// <summary>
		/// Permission for setting of the kernel rights (who can do what in SCADA)
		/// </summary>
		public static readonly KernelPermissionItem EditKernelRightsItem;

		/// <summary>
		/// Permission for setting the behaviors of the projects (such as global variables project, alarm settings project etc.)
		/// </summary>
		public static readonly KernelPermissionItem EditProjectBehaviorsItem;

		#region Fields
		/// <summary>
		/// Holds Nothing when the name could not be parsed.
		/// </summary>
		private KernelPermission m_KernelPermission;
		#endregion

		/// <summary>
		/// Static constructor.
		/// </summary>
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
		/// Default constructor.
		/// </summary>
		public KernelPermissionItem()
			: base()
		{
		}

		/// <summary>
		/// Constructor initializing the item with name and allow flag.
		/// </summary>
		/// <param name="name">Permission name.</param>
		/// <param name="allow">Flag whether the permission is allowed in this context.</param>
		public KernelPermissionItem(string name, bool allow)
			: base(name, allow)
		{
			// Unlike the project and data point items, an unknown or empty name does not throw
			// here; it falls back to KernelPermission.Nothing.
			try
			{
				m_KernelPermission = (KernelPermission)Enum.Parse(typeof(KernelPermission), name, true);
			}
			catch
			{
				m_KernelPermission = KernelPermission.Nothing;
			}
		}

		/// <summary>
		/// Constructor initializing the item with kernel permission and allow flag.
		/// </summary>
		/// <param name="kernelPermission">Kernel permission.</param>
		/// <param name="allow">Flag whether the permission is allowed in this context.</param>
		public KernelPermissionItem(KernelPermission kernelPermission, bool allow)
			: base(kernelPermission.ToString(), allow)
		{
			m_KernelPermission = kernelPermission;
		}

		/// <summary>
		/// Compares the permission item with another item.
		/// </summary>
		/// <param name="anotherItem">Permission item to compare with.</param>
		/// <returns>True if both items are equal.</returns>
		public override bool EqualsButOmittingAllowFlag(PermissionItem anotherItem)
		{
			var anotherKernelPermissionItem = anotherItem as KernelPermissionItem;
			return anotherKernelPermissionItem != null && (m_KernelPermission == anotherKernelPermissionItem.m_KernelPermission);
		}

		/// <summary>
		/// Returnes a deep copy of this instance.
		/// </summary>
		/// <returns>Deep copy.</returns>
		public override PermissionItem DeepClone()
		{
			return new KernelPermissionItem(m_KernelPermission, Allow);
		}

		/// <summary>
		/// Gets the type identifier.
		/// </summary>
		/// <value>Type identificator.</value>
		public override Guid TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
		}

		/// <summary>
		/// The name of the serialized type passed to the object serialized to the stream as an XML element.
		/// </summary>
		public override string DefaultName
		{
			get { return "kernelPermissionItem"; }
		}
		
		/// <summary>
		/// Loads data from serialized state by the given reader.
		/// </summary>
		/// <param name="reader">Reader.</param>
		public override void ReadFrom(IReader reader)
		{
			base.ReadFrom(reader);
            try
            {
                m_KernelPermission = (KernelPermission)Enum.Parse(typeof(KernelPermission), Name, true);
            }
            catch
            {
                m_KernelPermission = KernelPermission.Nothing;
            }
		}
	}
}
