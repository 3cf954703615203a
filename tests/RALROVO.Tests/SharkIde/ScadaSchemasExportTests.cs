using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using RALROVO.AlarmServer.Shared.Data.Rights;
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Access.Control;
using RALROVO.Core.Access.Server;
using RALROVO.Core.Collections.Groups;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Xml;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Plugins.Modules;
using RALROVO.SCADA.Shared.RemoteAccess;
using Xunit;

namespace RALROVO.Tests.SharkIde
{
    /// <summary>
    /// The SCADA export (156): the schemas configuration the export writes for a terminal's SCADA
    /// project (one schema a page in the project's "schema_group", the group's default rights by the terminal's
    /// setting, written as ExportSchemasConfig writes it) is read back by the SCADA server's schema module (325's
    /// ProjectSchemas, as its schemas cache reads schemas.config). The writer runs in a domain based in the shell's
    /// folder, where the IDE loads 156 from (it refers to WPF, which Mono lacks; the writing needs none of it), the
    /// reader in one based in the SCADA server's folder.
    /// </summary>
    [Collection(OtherFoldersLast.Collection)]
    public class ScadaSchemasExportTests
    {
        static readonly string Root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../");
        static readonly string ShellDir = Path.GetFullPath(Path.Combine(Root, "301_RALROVO/bin/Debug/net48"));
        static readonly string ScadaDir = Path.GetFullPath(Path.Combine(Root, "423_RALROVOSCADAServerHost/bin/Debug/net48"));

        [Theory]
        [InlineData("EveryoneReadWrite", new[] { "Everyone : View" })]
        [InlineData("DefaultReadWriteGroups", new[] { "Role 0B5E2F6A-7C1D-4E3F-9A8B-1C2D3E4F5A6B_READ: View", "Role 0B5E2F6A-7C1D-4E3F-9A8B-1C2D3E4F5A6B_WRITE: View" })]
        public void Exported_schemas_config_is_read_by_the_scada_schema_module(string defaultRights, string[] rights)
        {
            var projectId = new Guid("0b5e2f6a-7c1d-4e3f-9a8b-1c2d3e4f5a6b");
            var pageId = Guid.NewGuid();
            var written = Run<ScadaSchemasWriteJob, byte[]>(ShellDir, job => job.Write(Path.Combine(ShellDir, "RALROVO.SharkPLC.IDE.ExportImport.Scada.dll"), projectId, pageId, defaultRights));
            var read = Run<ScadaSchemasReadJob, string[]>(ScadaDir, job => job.Read(Path.Combine(ScadaDir, "Modules", "RALROVO.SCADA.Modules.Schemas.Shared.dll"), written));
            Assert.Equal(new[] { $"schema {pageId} Overview", "group schema_group: 1 schema" }.Concat(rights), read);
        }

        [Fact]
        public void Each_user_asking_for_project_data_keeps_the_schema_rights_computed_for_them()
        {
            Assert.True(Run<ScadaSchemasRightsJob, bool>(ScadaDir, job => job.FirstAnswerKeepsItsRights(Path.Combine(ScadaDir, "Modules"))));
        }

        // Reading the rights of one owner over two groups (one grants View, the other a state change) gives them joined.
        [Fact]
        public void Extracting_one_owners_assignments_of_two_groups_leaves_the_groups_rights_as_they_were()
        {
            TaggableGroup<TaggableProjectItem> Group(AlarmPointPermission permission)
            {
                var rights = new Permissions();
                rights.Add(new AlarmPointPermissionItem(permission, true));
                var assignments = new PermissionAssignmentCollection();
                assignments.Add(new PermissionAssignment(new PermissionOwner(PermissionOwnerType.Everyone, null), rights));
                var group = new TaggableGroup<TaggableProjectItem>("group");
                group.AddTag(new PermissionCollectionTag(assignments));
                return group;
            }
            var first = Group(AlarmPointPermission.View);

            var joined = TaggableGroupPermissionCalculation<TaggableProjectItem>.ExtractPermissionAssignment(new[] { first, Group(AlarmPointPermission.ChangeGenericState) }, elements => true);

            Assert.Equal(2, Assert.Single(joined).Permissions.Count);
            Assert.Single(first.Tags.OfType<PermissionCollectionTag>().Single().Assignments.Single().Permissions);
        }

        // A data point's used properties, written as the schema module sends them, read back with their property names.
        [Fact]
        public void A_data_points_used_properties_keep_their_property_names_through_the_wire()
        {
            Assert.Equal(new[] { "Value", "State" }, Run<ScadaSchemasReadJob, string[]>(ScadaDir,
                job => job.RoundTripUsedProperties(Path.Combine(ScadaDir, "Modules", "RALROVO.SCADA.Modules.Schemas.Shared.dll"), new[] { "Value", "State" })));
        }

        static TResult Run<TJob, TResult>(string baseDir, Func<TJob, TResult> call)
        {
            var domain = AppDomain.CreateDomain("SCADA schemas " + typeof(TJob).Name, null, new AppDomainSetup { ApplicationBase = baseDir });
            try
            {
                // The serializer fills its type table from the domain's assemblies once: a serializer is made there
                // before this test assembly, whose references bring the installer's WPF assembly in under Mono once
                // another test loaded it, and before the module with its WPF types (none of them is looked up). The
                // serializer itself doesn't cross back (not serializable).
                try { domain.CreateInstanceFromAndUnwrap(typeof(RalrovoXmlSerializer).Assembly.Location, typeof(RalrovoXmlSerializer).FullName, false, BindingFlags.Public | BindingFlags.Instance, null, new object[] { new MemoryStream(), null }, null, null); }
                catch (System.Runtime.Serialization.SerializationException) { }
                return call((TJob)domain.CreateInstanceFromAndUnwrap(typeof(TJob).Assembly.Location, typeof(TJob).FullName));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }
    }

    public class ScadaSchemasWriteJob : MarshalByRefObject
    {
        /// <summary>
        /// The schemas configuration of one exported page, its group's rights set by 156's export (SetRights) from
        /// the terminal's default-rights setting, written with the root the export gives schemas.config.
        /// </summary>
        public byte[] Write(string modulePath, Guid projectId, Guid pageId, string defaultRights)
        {
            var module = Assembly.LoadFrom(modulePath);
            Type T(string name) => module.GetType("RALROVO.SharkPLC.IDE.Definitions.Task." + name, true);
            var projectSchemas = (IRalrovoSerializable)Activator.CreateInstance(T("ProjectSchemas"));
            var group = Activator.CreateInstance(typeof(TaggableGroup<>).MakeGenericType(T("TaggableSchemaItem")), "schema_group");
            T("ProjectSchemas").GetMethod("AddSchemaGroup").Invoke(projectSchemas, new[] { group });
            var schema = Activator.CreateInstance(T("Schema"), pageId, "Overview");
            T("ProjectSchemas").GetMethod("AddSchema").Invoke(projectSchemas, new[] { schema });
            group.GetType().GetMethod("Add", new[] { T("TaggableSchemaItem") }).Invoke(group, new[] { Activator.CreateInstance(T("TaggableSchemaItem"), schema) });
            T("ScadaExportTaskGraphicalSchemas").GetMethod("SetRights", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new[] { projectId, group, "scada", Enum.Parse(T("DefaultScadaRights"), defaultRights) });

            var stream = new MemoryStream();
            new RalrovoXmlSerializer(stream).WriteRoot("http://dev.jalmedor.eu/scada/schemas", "schemaConfig", projectSchemas);
            return stream.ToArray();
        }
    }

    public class ScadaSchemasReadJob : MarshalByRefObject
    {
        /// <summary>The schemas, the groups and their permission assignments as the SCADA schema module reads them.</summary>
        public string[] Read(string schemasSharedPath, byte[] schemasConfig)
        {
            var shared = Assembly.LoadFrom(schemasSharedPath);
            RalrovoXmlSerializer.PopulateAbstractObjectIdentificationTable(shared); // loaded after the table was filled
            var projectSchemasType = shared.GetType("RALROVO.SCADA.Modules.Schemas.Shared.ProjectSchemas", true);
            var serializer = new RalrovoXmlSerializer(new MemoryStream(schemasConfig), new SerializationParameters());
            var projectSchemas = typeof(RalrovoXmlSerializer).GetMethod("ReadRoot").MakeGenericMethod(projectSchemasType)
                .Invoke(serializer, new object[] { "http://dev.jalmedor.eu/scada/schemas", "schemaConfig", new object[0] });

            object Get(object o, string name) => o.GetType().GetProperty(name).GetValue(o);
            var schemas = ((IEnumerable)Get(projectSchemas, "Schemas")).Cast<object>().Select(s => $"schema {Get(s, "Id")} {Get(s, "Name")}");
            var groups = ((IEnumerable)Get(projectSchemas, "SchemaGroups")).Cast<object>().ToArray();
            var groupLines = groups.Select(g => $"group {Get(g, "Name")}: {((IEnumerable)Get(g, "SimpleElements")).Cast<object>().Count()} schema");
            var rights = groups.SelectMany(g => ((IEnumerable)Get(g, "Tags")).OfType<PermissionCollectionTag>())
                .SelectMany(tag => tag.Assignments)
                .Select(a => $"{a.PermissionOwner.Type} {a.PermissionOwner.Name}: " + string.Join(",", a.Permissions.Where(p => p.Allow).Select(p => p.Name)));
            return schemas.Concat(groupLines).Concat(rights).ToArray();
        }

        /// <summary>A data point's used properties written and read back as the schema module sends them.</summary>
        public string[] RoundTripUsedProperties(string schemasSharedPath, string[] propertyNames)
        {
            var shared = Assembly.LoadFrom(schemasSharedPath);
            RalrovoXmlSerializer.PopulateAbstractObjectIdentificationTable(shared);
            var type = shared.GetType("RALROVO.SCADA.Modules.Schemas.Shared.DataPointUsedProperties", true);
            var used = Activator.CreateInstance(type);
            type.GetField("PropertyNames").SetValue(used, new List<string>(propertyNames));
            var stream = new MemoryStream();
            new RalrovoXmlSerializer(stream).WriteRoot("http://dev.jalmedor.eu/scada/datapoints", "dpp", (IRalrovoSerializable)used);
            var read = typeof(RalrovoXmlSerializer).GetMethod("ReadRoot").MakeGenericMethod(type)
                .Invoke(new RalrovoXmlSerializer(new MemoryStream(stream.ToArray()), new SerializationParameters()), new object[] { "http://dev.jalmedor.eu/scada/datapoints", "dpp", new object[0] });
            return ((List<string>)type.GetField("PropertyNames").GetValue(read))?.ToArray();
        }
    }

    public class ScadaSchemasRightsJob : MarshalByRefObject
    {
        /// <summary>
        /// Two users ask the SCADA schema module (234) in turn for a project's data, as the kernel asks each module
        /// for GetProjectDataByParts, the project's schemas.config (data version 1) already in the module's cache:
        /// whether the first user's answer still carries the rights table computed for that user.
        /// </summary>
        public bool FirstAnswerKeepsItsRights(string modulesDir)
        {
            var module = Assembly.LoadFrom(Path.Combine(modulesDir, "RALROVO.SCADA.Modules.Schemas.dll")).GetType("RALROVO.SCADA.Modules.Schemas.SchemasModule", true);
            var schemasType = Assembly.LoadFrom(Path.Combine(modulesDir, "RALROVO.SCADA.Modules.Schemas.Shared.dll")).GetType("RALROVO.SCADA.Modules.Schemas.Shared.ProjectSchemas", true);
            var projectId = Guid.NewGuid();
            object cache = module.GetField("m_Cache", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            object loaded = cache.GetType().GetField("m_ProjectSchemas", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(cache);
            loaded.GetType().GetMethod("SetItem").Invoke(loaded, new object[] { projectId, Activator.CreateInstance(schemasType, "1"), TimeSpan.FromHours(1), false });
            var schemasModule = (SystemModule)Activator.CreateInstance(module);
            var environment = (IServerEnvironment)new DomainGetterOnly().GetTransparentProxy();
            object Ask(string user)
            {
                var answer = new List<IRalrovoSerializable>();
                var principal = new ConnectedPrincipal(new SessionLessPrincipal(new Identity(user), Guid.NewGuid(), new Group[0], null), user + "-token", Guid.NewGuid());
                schemasModule.AddModuleDataIntroduction("GetProjectDataByParts", answer, null, environment, new DataOperationContext { ProjectId = projectId },
                    new ScadaConnectedPrincipalState(principal, false, null, null));
                return answer.Single();
            }

            object first = Ask("anna");
            object rights = schemasType.GetProperty("SchemaRightsTable").GetValue(first);
            Ask("boris");
            return rights != null && rights == schemasType.GetProperty("SchemaRightsTable").GetValue(first);
        }

        /// <summary>The server environment as far as the module asks it here: the getter of a project's domain.</summary>
        class DomainGetterOnly : RealProxy
        {
            public DomainGetterOnly() : base(typeof(IServerEnvironment)) { }

            public override IMessage Invoke(IMessage msg) => new ReturnMessage((Func<Guid, string>)(id => null), null, 0, null, (IMethodCallMessage)msg);
        }
    }
}
