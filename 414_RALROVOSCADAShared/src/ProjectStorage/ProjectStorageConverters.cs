/*
 * Extension methods that translate project data in both directions between storage message types
 * and the kernel's runtime types. ConvertProjectList is the main entry point: it builds Project
 * objects, puts each one in its own group that carries the permission tags, records a startup
 * behavior per project, and stamps the collection with a version taken from the newest change
 * time. The rights, owner and permission converters call into each other. Location, metadata and
 * owner converters return null for null input, while the rights and permission converters return
 * empty lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Access.Control;
using RALROVO.Core.Extensibility;
using RALROVO.Core.LocationBasedServices;
using RALROVO.SCADA.ProjectStorage.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Kernel;
using RALROVO.SCADA.Shared.Kernel.Rights;
using RALROVO.SCADA.Shared.Persistence.Storage;

namespace RALROVO.SCADA.Shared.ProjectStorage
{
    public static class ProjectStorageConverters
    {
        /// <summary>
        /// Returns null when either the location or its GPS coordinates are missing; only latitude
        /// and longitude are copied.
        /// </summary>
        public static ProjectMessageLocation ConvertLocation(this Location source)
        {
            if (source != null && source.GpsCoordinates != null)
            {
                return new ProjectMessageLocation()
                {
                    Latitude = source.GpsCoordinates.Latitude,
                    Longitude = source.GpsCoordinates.Longitude,
                };
            }

            return null;
        }

        /// <summary>
        /// Any non-null message gets a Gps object, so this direction never produces a Location
        /// without coordinates.
        /// </summary>
        public static Location ConvertLocation(this ProjectMessageLocation source)
        {
            if (source != null)
            {
                return new Location()
                {
                    GpsCoordinates = new Gps()
                    {
                        Latitude = source.Latitude,
                        Longitude = source.Longitude,
                    }
                };
            }

            return null;
        }

        public static List<ProjectMetadataItem> ConvertMetadata(this Dictionary<string, string> source)
        {
            if (source == null)
                return null;

            // Items follow the dictionary's enumeration order, and null values are copied
            // unchanged.
            return source.Select(o => new ProjectMetadataItem()
            {
                Key = o.Key,
                Value = o.Value
            }).ToList();
        }

        /// <summary>
        /// Blank or whitespace keys are dropped, and for duplicate keys the first item wins, which
        /// stops Dictionary.Add from throwing. Example: [{a,1},{a,2},{" ",3}] yields {a:1}.
        /// </summary>
        public static Dictionary<string, string> ConvertMetadata(this List<ProjectMetadataItem> source)
        {
            if (source == null)
                return null;

            var result = new Dictionary<string, string>(source.Count);
            foreach (var item in source)
            {
                if (!String.IsNullOrWhiteSpace(item.Key) && !result.ContainsKey(item.Key))
                    result.Add(item.Key, item.Value);
            }

            return result;
        }

        /// <summary>
        /// Converts a list of ProjectMessage to ProjectListMessage
        /// </summary>
        /// <param name="source">source data</param>
        /// <param name="getImplicitDomain">function that searches implicit domain, might be NULL</param>
        /// <returns>converted data</returns>
        public static ProjectListMessage ConvertProjectList(this List<ProjectMessage> source, Func<Guid,string> getImplicitDomain)
        {
            var result = new ProjectListMessage();
            var projects = new ProjectCollection();
            var behaviors = new ProjectBehaviors();
            result.Projects = projects;
            result.ProjectBehaviors = behaviors;
            // MinValue has zero ticks, so a null or empty source gives DataVersion "0".
            var latestProjectChange = DateTime.MinValue;

            if (source != null)
            {
                foreach (var item in source)
                {
                    var project = new Project(item.Name, item.ProjectId, item.TimeZone);
                    project.Domain = item.Domain;
                    // The lambda captures this iteration's project, so each owner's
                    // implicit-domain lookup is bound to that project's id and runs only when
                    // invoked. It is null when no lookup was supplied.
                    var projectDomain = getImplicitDomain == null ? null : new Func<string>(() => { return getImplicitDomain(project.Id); });
                    project.Location = item.Location.ConvertLocation();
                    project.LastChange = item.LastChange;
                    // Example: if projects have LastChange values t1 < t2, then DataVersion
                    // becomes t2.Ticks, so only the newest change affects the version.
                    if (project.LastChange > latestProjectChange)
                        latestProjectChange = project.LastChange;
                    project.SuggestedEvalPeriod = item.SuggestedEvalPeriod;
                    project.Metadata = item.Metadata.ConvertMetadata();

                    // Each project gets its own group, named after the project and holding only
                    // that project; the rights tag is attached to this group.
                    var group = new RALROVO.Core.Collections.Groups.TaggableGroup<TaggableProjectItem>("GroupFor-" + item.Name);
                    group.Add(new TaggableProjectItem(project));
                    projects.AddProjectGroup(group);
                    projects.AddProject(project);

                    // Rights
                    if (item.Rights != null)
                    {
                        // Skipped when Rights is null; an empty rights list still adds a tag with
                        // no assignments.
                        var tagProjectRights = new PermissionCollectionTag(new PermissionAssignmentCollection());
                        tagProjectRights.Assignments.AddRange(item.Rights.ConvertRights(projectDomain));
                        group.AddTag(tagProjectRights);
                    }

                    // Startup Run Command
                    var runCommand = item.StartupRunCommand.ConvertRunCommand();
                    // Every project gets exactly one behavior, whether or not it has rights.
                    behaviors.AddBehavior(new ProjectBehavior(project.Id, new RunSettings(runCommand))); ;
                }
            }

            result.Projects.DataVersion = latestProjectChange.Ticks.ToString();

            return result;
        }

        /// <summary>
        /// Maps by member name using a case-sensitive parse, so any name that RunCommand does not
        /// define falls back to Stop.
        /// </summary>
        public static RunCommand ConvertRunCommand(this ProjectMessageRunCommand cmd)
        {
            RunCommand result;
            if (!Enum.TryParse<RunCommand>(cmd.ToString(), out result))
                result = RunCommand.Stop;

            return result;
        }

        /// <summary>
        /// Uses the same name-based mapping in the reverse direction, also falling back to Stop.
        /// </summary>
        public static ProjectMessageRunCommand ConvertRunCommand(this RunCommand cmd)
        {
            ProjectMessageRunCommand result;
            if (!Enum.TryParse<ProjectMessageRunCommand>(cmd.ToString(), out result))
                result = ProjectMessageRunCommand.Stop;

            return result;
        }

        /// <summary>
        /// Returns a new empty list for null or empty input, so ConvertProjectList can pass the
        /// result straight to AddRange. Every owner receives the same implicit-domain function.
        /// </summary>
        public static IList<PermissionAssignment> ConvertRights(this List<ProjectMessageRights> source, Func<string> getImplicitDomain)
        {
            if (source == null || source.Count == 0)
                return new List<PermissionAssignment>();

            var result = new List<PermissionAssignment>(source.Count);
            foreach (var rights in source)
            {
                // An owner whose Type string is not a PermissionOwnerType name throws inside
                // ConvertOwner, which aborts the whole list and, through it, ConvertProjectList.
                result.Add(new PermissionAssignment(rights.Owner.ConvertOwner(getImplicitDomain), rights.Permissions.ConvertPermissions()));
            }

            return result;
        }

        /// <summary>
        /// Converts each assignment's owner and permissions in index order; null or empty input
        /// gives an empty list.
        /// </summary>
        public static List<ProjectMessageRights> ConvertRights(this IList<PermissionAssignment> source)
        {
            if (source == null || source.Count == 0)
                return new List<ProjectMessageRights>();

            var result = new List<ProjectMessageRights>();
            for(int i=0; i < source.Count; i++)
            {
                var assignment = source[i];
                result.Add(new ProjectMessageRights() { Owner = assignment.PermissionOwner.ConvertOwner(), Permissions = assignment.Permissions.ConvertPermissions() });
            }

            return result;
        }

        /// <summary>
        /// Stores the enum Type as its member name, which is the form the reverse ConvertOwner
        /// parses back with Enum.TryParse.
        /// </summary>
        public static ProjectMessageOwner ConvertOwner(this PermissionOwner source)
        {
            if (source == null)
                return null;

            var result = new ProjectMessageOwner();
            ((ProjectMessageOwner_Persistent)result).Type = source.Type.ToString();
            ((ProjectMessageOwner_Persistent)result).Name = source.Name;
            ((ProjectMessageOwner_Persistent)result).Domain = source.DomainPersistent;
            return result;
        }

        /// <summary>
        /// Throws on an unrecognised type string instead of falling back to a default, then
        /// attaches the implicit-domain function, which may be null.
        /// </summary>
        public static PermissionOwner ConvertOwner(this ProjectMessageOwner_Persistent source, Func<string> getImplicitDomain)
        {
            if (source == null)
                return null;

            PermissionOwnerType type;
            if (!Enum.TryParse<PermissionOwnerType>(source.Type, out type))
                throw new Exception($"Unknown type of owner: '{source.Type}'.");

            var ret = new PermissionOwner(type, source.Name, source.Domain);
            ret.SetImplicitDomainFunc(getImplicitDomain);
            return ret;
        }

        /// <summary>
        /// Always returns a Permissions instance, empty for null or empty input; entries are added
        /// in source order.
        /// </summary>
        public static Permissions ConvertPermissions(this List<ProjectMessagePermission> source)
        {
            var result = new Permissions();
            if (source == null || source.Count == 0)
                return result;
            foreach (var perm in source)
            {
                result.Add(new ProjectPermissionItem(perm.Name, perm.Allow));
            }

            return result;
        }

        /// <summary>
        /// Copies the name and allow flag of each entry; null input gives an empty list rather than
        /// null.
        /// </summary>
        public static List<ProjectMessagePermission> ConvertPermissions(this Permissions source)
        {
            var result = new List<ProjectMessagePermission>();
            if (source == null || source.Count == 0)
                return result;

            for (int i = 0; i < source.Count; i++)
            {
                var perm = source[i];
                result.Add(new ProjectMessagePermission() { Name = perm.Name, Allow = perm.Allow });
            }

            return result;
        }
    }
}
