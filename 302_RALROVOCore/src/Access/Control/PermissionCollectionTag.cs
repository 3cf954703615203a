/*
 * Attaches a collection of permission assignments to an object as a serializable tag. The
 * assignments are written and read as one list under a groups namespace. Tags of the same type
 * merge by combining assignments with equal owners, and a function giving the implicit domain can
 * be handed down to each assignment's owner.
 */
using RALROVO.Core.Extensibility;
using RALROVO.Core.Persistence.Serialization;
using System;
using System.Collections.Generic;

namespace RALROVO.Core.Access.Control
{
	[SerializationGuidAttribute("52F765D9-6FAC-4914-B4BC-5B9D47E70B72")]
	public class PermissionCollectionTag
		: IRalrovoSerializableTag
	{
		#region Fields
		private PermissionAssignmentCollection m_Assignments;
		#endregion

		#region Properties
		public PermissionAssignmentCollection Assignments
		{
			get
			{
				return this.m_Assignments;
			}
		}
		#endregion

		#region Ctors
		/// <summary>
		/// Leaves the assignments null until ReadFrom runs, and Merge needs them set.
		/// </summary>
		public PermissionCollectionTag()
		{
		}

		public PermissionCollectionTag(PermissionAssignmentCollection assignments)
		{
			this.m_Assignments = assignments;
		}
		#endregion

		#region IRalrovoSerializableTag implementation
		public string DefaultName => "permissionCollectionTag";

		public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(base.GetType());

		public void WriteTo(IWriter writer)
		{
			writer.WriteListOfObjects(
				"http://dev.vendor.example/groups", "assignments", this.m_Assignments);
		}

		public void ReadFrom(IReader reader)
		{
			IList<PermissionAssignment> assignments = reader.ReadListOfObjects<PermissionAssignment>("http://dev.vendor.example/groups", "assignments");
			// A new collection is always created, so a tag read without any list ends up with an
			// empty collection rather than null.
			this.m_Assignments = new PermissionAssignmentCollection();
			if (assignments != null)
				this.m_Assignments.AddRange(assignments);
		}

		public bool Merge(ITag other)
		{
			PermissionCollectionTag otherPermissionsTag = other as PermissionCollectionTag;
			// Tags of any other type are not merged, and returning false tells the caller so.
			if (otherPermissionsTag == null)
				return false;
			this.m_Assignments.Merge(otherPermissionsTag.m_Assignments);
			return true;
		}
		#endregion

		#region Internal methods
		internal void SetImplicitDomainFunc(Func<string> getImplicitDomain)
		{
			// Null collections, null assignments and assignments without an owner are skipped.
			if (this.m_Assignments != null)
				foreach (PermissionAssignment assignment in this.m_Assignments)
					if (assignment != null && assignment.PermissionOwner != null)
						assignment.PermissionOwner.SetImplicitDomainFunc(getImplicitDomain);
		}
		#endregion
	}
}
