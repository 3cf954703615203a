/*
 * Extension methods that translate between the kernel's project, location, run-command and
 * permission types and the message types used by project storage. ConvertProjectList builds a full
 * project list from stored messages and uses the location, run-command and rights converters for
 * each project. The other methods come in pairs, one for each direction. Null and empty input do
 * not all map to the same shape: locations and owners become null, rights become an empty list,
 * and permissions become null.
 */
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Access.Control;
using RALROVO.Core.Collections.Groups;
using RALROVO.Core.Extensibility;
using RALROVO.Core.LocationBasedServices;
using RALROVO.SCADA.ProjectStorage.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Kernel;
using RALROVO.SCADA.Shared.Kernel.Rights;
using RALROVO.SCADA.Shared.Persistence.Storage;
using RALROVO.SCADA.Shared.RemoteAccess;
using System;
using System.Collections.Generic;

namespace RALROVO.SCADA.Shared.ProjectStorage;

public static class ProjectStorageConverters
{
    /// <summary>
    /// Returns null when either the location or its GPS coordinates are missing, so a location
    /// without coordinates is not stored.
    /// </summary>
    public static ProjectMessageLocation ConvertLocation(this Location source)
    {
        if (source != null && source.GpsCoordinates != null)
            return new ProjectMessageLocation()
            {
                Latitude = source.GpsCoordinates.Latitude,
                Longitude = source.GpsCoordinates.Longitude
            };
        return null;
    }

    /// <summary>
    /// This direction always creates a Gps object from the two stored values. A location that had
    /// no coordinates was stored as null, so it comes back as null rather than as an empty
    /// Location.
    /// </summary>
    public static Location ConvertLocation(this ProjectMessageLocation source)
    {
        if (source == null)
            return null;
        return new Location()
        {
            GpsCoordinates = new Gps()
            {
                Latitude = source.Latitude,
                Longitude = source.Longitude
            }
        };
    }

    /// <summary>
    /// Each message becomes a Project placed in its own single-member group named "GroupFor-" plus
    /// the project name, and its rights are attached as a permission tag on that group. Every
    /// project also gets a behavior holding its startup run command. DataVersion is the tick count
    /// of the newest LastChange among the messages. For a null or empty source it stays
    /// DateTime.MinValue, whose Ticks is 0, so DataVersion becomes "0".
    /// </summary>
    public static ProjectListMessage ConvertProjectList(this List<ProjectMessage> source)
    {
        ProjectListMessage projectListMessage = new ProjectListMessage();
        ProjectCollection projectCollection = new ProjectCollection();
        ProjectBehaviors projectBehaviors = new ProjectBehaviors();
        projectListMessage.Projects = projectCollection;
        projectListMessage.ProjectBehaviors = projectBehaviors;
        DateTime t1 = DateTime.MinValue;
        if (source != null)
        {
            foreach (ProjectMessage projectMessage in source)
            {
                DateTime lastChange = projectMessage.LastChange;
                if (lastChange > t1)
                    t1 = lastChange;
                Project project = new Project(projectMessage.Name, projectMessage.ProjectId, projectMessage.TimeZone);
                project.Domain = projectMessage.Domain;
                project.Location = ConvertLocation(projectMessage.Location);
                project.SuggestedEvalPeriod = projectMessage.SuggestedEvalPeriod;
                TaggableGroup<TaggableProjectItem> projectGroup = new TaggableGroup<TaggableProjectItem>("GroupFor-" + projectMessage.Name);
                projectGroup.Add(new TaggableProjectItem(project));
                projectCollection.AddProjectGroup(projectGroup);
                projectCollection.AddProject(project);
                // A project without rights gets no permission tag on its group at all.
                if (projectMessage.Rights != null)
                {
                    PermissionCollectionTag permissionCollectionTag = new PermissionCollectionTag(new PermissionAssignmentCollection());
                    permissionCollectionTag.Assignments.AddRange(projectMessage.Rights.ConvertRights());
                    projectGroup.AddTag(permissionCollectionTag);
                }
                RunCommand cmd = ConvertRunCommand(projectMessage.StartupRunCommand);
                projectBehaviors.AddBehavior(new ProjectBehavior(project.Id, new RunSettings(cmd)));
            }
        }
        projectListMessage.Projects.DataVersion = t1.Ticks.ToString();
        return projectListMessage;
    }

    /// <summary>
    /// Maps by member name between the two enums. A name the target enum lacks falls back to Stop
    /// here, and to the zero value in the reverse method below.
    /// </summary>
    public static RunCommand ConvertRunCommand(this ProjectMessageRunCommand cmd)
    {
        RunCommand result;
        if (!Enum.TryParse(cmd.ToString(), out result))
            result = RunCommand.Stop;
        return result;
    }

    public static ProjectMessageRunCommand ConvertRunCommand(this RunCommand cmd)
    {
        ProjectMessageRunCommand result;
        if (!Enum.TryParse(cmd.ToString(), out result))
            result = 0;
        return result;
    }

    /// <summary>
    /// Null or empty input gives an empty list, never null. Each entry's owner and permissions go
    /// through ConvertOwner and ConvertPermissions. An entry without permissions therefore gets
    /// null Permissions, and an unknown owner type stops the whole conversion with an exception.
    /// </summary>
    public static IList<PermissionAssignment> ConvertRights(this List<ProjectMessageRights> source)
    {
        if (source == null || source.Count == 0)
            return (IList<PermissionAssignment>)new List<PermissionAssignment>();
        List<PermissionAssignment> permissionAssignmentList = new List<PermissionAssignment>(source.Count);
        for (int index = 0; index < source.Count; ++index)
        {
            ProjectMessageRights projectMessageRights = source[index];
            permissionAssignmentList.Add(new PermissionAssignment(projectMessageRights.Owner.ConvertOwner(), projectMessageRights.Permissions.ConvertPermissions()));
        }
        return (IList<PermissionAssignment>)permissionAssignmentList;
    }

    /// <summary>
    /// Inverse of the method above. The owner built by ConvertOwner is cast to the persistent owner
    /// type that ProjectMessageRights holds.
    /// </summary>
    public static List<ProjectMessageRights> ConvertRights(this IList<PermissionAssignment> source)
    {
        if (source == null || source.Count == 0)
            return new List<ProjectMessageRights>();
        List<ProjectMessageRights> projectMessageRightsList = new List<ProjectMessageRights>();
        for (int index = 0; index < source.Count; ++index)
        {
            PermissionAssignment permissionAssignment = source[index];
            projectMessageRightsList.Add(new ProjectMessageRights()
            {
                Owner = (ProjectMessageOwner_Persistent)permissionAssignment.PermissionOwner.ConvertOwner(),
                Permissions = permissionAssignment.Permissions.ConvertPermissions()
            });
        }
        return projectMessageRightsList;
    }

    public static ProjectMessageOwner ConvertOwner(this PermissionOwner source)
    {
        if (source == null)
            return (ProjectMessageOwner)null;
        return new ProjectMessageOwner()
        {
            Type = source.Type.ToString(),
            Name = source.Name,
            Domain = source.Domain
        };
    }

    /// <summary>
    /// The owner type text must name a PermissionOwnerType member with matching case, or an
    /// exception is thrown. The domain passes through DomainEntityKey.FixDomainOfPersistentEntity
    /// before the owner is built.
    /// </summary>
    public static PermissionOwner ConvertOwner(this ProjectMessageOwner_Persistent source)
    {
        if (source == null)
            return (PermissionOwner)null;
        if (!Enum.TryParse(source.Type, out PermissionOwnerType result))
            throw new Exception(string.Format("Unknown type of owner: '{0}'.", (object)source.Type));
        return new PermissionOwner(result, source.Name, DomainEntityKey.FixDomainOfPersistentEntity(source.Domain));
    }

    /// <summary>
    /// Null or empty input gives null, not an empty Permissions. Each entry becomes a
    /// ProjectPermissionItem carrying its name and allow flag.
    /// </summary>
    public static Permissions ConvertPermissions(this List<ProjectMessagePermission> source)
    {
        if (source == null || source.Count == 0)
            return (Permissions)null;
        Permissions permissions = new Permissions();
        foreach (ProjectMessagePermission projectMessagePermission in source)
            permissions.Add((PermissionItem)new ProjectPermissionItem(projectMessagePermission.Name, projectMessagePermission.Allow));
        return permissions;
    }

    /// <summary>
    /// Also returns null for null or empty input, so an assignment without permissions is stored
    /// with no permission list.
    /// </summary>
    public static List<ProjectMessagePermission> ConvertPermissions(this Permissions source)
    {
        if (source == null || source.Count == 0)
            return (List<ProjectMessagePermission>)null;
        List<ProjectMessagePermission> permissionList = new List<ProjectMessagePermission>();
        for (int index = 0; index < source.Count; ++index)
        {
            PermissionItem permissionItem = source[index];
            permissionList.Add(new ProjectMessagePermission()
            {
                Name = permissionItem.Name,
                Allow = permissionItem.Allow
            });
        }
        return permissionList;
    }
}
