/*
 * Pairs a permission owner with the permissions it assigned, and reads and writes that pair
 * through the framework's reader and writer under the permissions namespace. The owner is written
 * as an object and the items as a list of abstract objects, so each item keeps its concrete type.
 * Merge folds another assignment's items into this one only when both owners are equal.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Access.Authentication;
using System;
using System.Globalization;
using System.Collections.Generic;

namespace RALROVO.Core.Access.Control
{
	[SerializationGuidAttribute("AF063CAE-E2A0-4dcf-AC57-2D46711C6FF6")]
	public class PermissionAssignment 
		: IRalrovoSerializable
	{
		#region Fields
		private PermissionOwner m_PermissionOwner;
		private Permissions m_Permissions;
		#endregion

		#region Properties
		/// <summary>
		/// Gets the PermissionOwner which is responsible for this assignment.
		/// </summary>
		public PermissionOwner PermissionOwner
		{
			get
			{
				return this.m_PermissionOwner;
			}
		}

		/// <summary>
		/// Gets the collection of permissions which were assigned from the PermissionOwner.
		/// </summary>
		public Permissions Permissions
		{
			get
			{
				return this.m_Permissions;
			}
		}
		#endregion

		#region Ctors
		/// <summary>
		/// Leaves owner and permissions null until ReadFrom sets them.
		/// </summary>
		public PermissionAssignment()
		{
		}

		public PermissionAssignment(PermissionOwner permissionOwner, Permissions permissions)
		{
			if (permissionOwner == null)
				throw new ArgumentNullException("permissionOwner");
			if (permissions == null)
				throw new ArgumentNullException("permissions");
			
			this.m_PermissionOwner = permissionOwner;
			this.m_Permissions = permissions;
		}
		#endregion

		#region IRalrovoSerializable implementation
		/// <summary>
		/// The id comes from the SerializationGuid attribute of the runtime type, so subclasses
		/// report their own id.
		/// </summary>
		public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(base.GetType());

		public string DefaultName => "permissionAssignment";

		public void ReadFrom(IReader reader)
		{
			this.m_PermissionOwner = reader.ReadObject<PermissionOwner>(Permissions.PermissionsXmlNamespace, "owner");

			IList<IRalrovoSerializable> items = reader.ReadListOfAbstractObjects(Permissions.PermissionsXmlNamespace, "items", "i");
			// When no list was read, the permissions are left as they were, which is null after
			// the parameterless constructor. Each read item must be a PermissionItem, or the cast
			// in the loop throws.
			if (items != null)
			{
				this.m_Permissions = new Permissions();
				foreach (PermissionItem item in items)
					this.m_Permissions.Add(item);
			}
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteObject(Permissions.PermissionsXmlNamespace, "owner", this.m_PermissionOwner);
			// A null permission set writes no items element at all, while the owner is always
			// written.
			if (this.m_Permissions != null)
				writer.WriteListOfAbstractObjects(Permissions.PermissionsXmlNamespace, "items", "i", this.m_Permissions);
		}
		#endregion

		#region Internal methods
		internal bool Merge(PermissionAssignment other)
		{
			// Owner equality decides the match. On a match, the other side's items that this side
			// lacks by identity are added, and flags already present stay unchanged.
			if (this.m_PermissionOwner.Equals(other.m_PermissionOwner))
			{
				this.m_Permissions.Merge(other.m_Permissions);
				return true;
			}
			return false;
		}
		#endregion

		#region Overrides
		public override string ToString()
		{
			if (this.m_PermissionOwner != null)
				return this.m_PermissionOwner.ToString();
			return string.Format(CultureInfo.InvariantCulture, "Owner: null");
		}
		#endregion
	}
}
