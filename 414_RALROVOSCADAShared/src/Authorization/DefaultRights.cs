using System;
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Access.Control;
using RALROVO.Core.Collections.Groups;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Extensibility;
using System.Xml;

namespace RALROVO.SCADA.Shared.Authorization
{
	/// <summary>
	/// Builds default READ and WRITE role permissions for a project group.
	/// </summary>
	public static class DefaultRights
	{
		/// <summary>
		///     Merges multiple groups into one and adds an optional newly created value.
		/// </summary>
		public static void EnsureDefaultRights<T>(TaggableGroup<T> group, Guid projectId, Permissions readPermissions,
			Permissions writePermissions, Func<T> createItem)
			where T : ITaggable, IRalrovoSerializable
		{
			// newly create a single group - incorporate additional item if specified and set permissions
			var newGroup = new TaggableGroup<T>(group.Name);
			// A null createItem adds no item, but the permission tag is still merged in.
			if (createItem != null)
			{
				newGroup.Add(createItem());
			}

			EnsurePermissions(newGroup, projectId, readPermissions, writePermissions);

			// The existing group is updated only through Merge; newGroup exists only to carry the
			// new item and tag.
			TaggableGroup<T>.Merge(new[] { group }, new[] { newGroup });
		}

		private static void EnsurePermissions<T>(TaggableGroup<T> group, Guid projectId,
			Permissions readPermissions, Permissions writePermissions)
			where T : ITaggable, IRalrovoSerializable
		{
			// READ, WRITE
			var permissionAssignments = new PermissionAssignmentCollection();

			// Role names are the project GUID in upper case plus a suffix, e.g.
			// "1B2C...-..._READ"; both roles must be named this way wherever they are checked.
			permissionAssignments.Add(new PermissionAssignment(new PermissionOwner(PermissionOwnerType.Role, XmlConvert.ToString(projectId).ToUpper() + "_READ"), readPermissions));
			permissionAssignments.Add(new PermissionAssignment(new PermissionOwner(PermissionOwnerType.Role, XmlConvert.ToString(projectId).ToUpper() + "_WRITE"), writePermissions));

			// tag the group with the permissions
			var permissionTag = new PermissionCollectionTag(permissionAssignments);
			group.AddTag(permissionTag);
		}
	}
}
