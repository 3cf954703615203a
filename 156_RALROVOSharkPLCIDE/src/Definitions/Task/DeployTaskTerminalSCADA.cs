using System;
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Access.Control;
using RALROVO.Core.Collections.Groups;
using RALROVO.Core.Extensibility;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.Authorization;

namespace RALROVO.SharkPLC.IDE.Definitions.Task
{
	/// <summary>
	/// Written from its callers (the SCADA schema export's default rights of a project's schema group):
	/// the group is tagged with its permission assignments as the SCADA server reads them.
	/// </summary>
	internal static class DeployTaskTerminalSCADA
	{
		/// <summary>Everyone gets the permissions the callback fills.</summary>
		public static void CreateDefaultRightsFor_EveryoneReadWrite<T>(TaggableGroup<T> group, Action<Permissions> fillPermissions)
			where T : ITaggable, IRalrovoSerializable
		{
			var permissions = new Permissions();
			fillPermissions(permissions);
			var assignments = new PermissionAssignmentCollection();
			assignments.Add(new PermissionAssignment(new PermissionOwner(PermissionOwnerType.Everyone, null), permissions));
			group.AddTag(new PermissionCollectionTag(assignments));
		}

		/// <summary>The project's READ and WRITE roles (the SCADA shared default rights) get the permissions the callback fills.</summary>
		public static void CreateDefaultRightsFor_DefaultReadWriteGroups<T>(TaggableGroup<T> group, Guid projectId, string domain, Action<Permissions, Permissions> fillPermissions)
			where T : ITaggable, IRalrovoSerializable
		{
			var read = new Permissions();
			var write = new Permissions();
			fillPermissions(read, write);
			DefaultRights.EnsureDefaultRights(group, projectId, read, write, null);
		}
	}
}
