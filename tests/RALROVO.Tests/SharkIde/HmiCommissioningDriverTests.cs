using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Xml;
using RALROVO.Drivers.SscpClient;
using RALROVO.Tests.Sscp;
using Xunit;

namespace RALROVO.Tests.SharkIde
{
    /// <summary>
    /// The HMI commissioning session's communication (312): its read and write passes hand each value node to the
    /// platform's driver, whose Modbus one sends driver commands (command, slave, 0-based start, count or value) on
    /// the controller's SSCP connection and decodes the reply. Run in a domain based in the shell's folder, where the
    /// IDE loads the HMI base from (it refers to WPF, which Mono lacks; the driver needs none of it), against the
    /// loopback SSCP peer. The type ids the HMI data gives variables, the stored number of an unknown inheritance
    /// state, the program links' hash codes, a user struct type's saved parameters, the equality of array index
    /// path parts, a new configuration's default users (their passwords, their flags saved and loaded), the two state-mapping
    /// metadata of a link saved and loaded, the LCD text normalizer of a device naming no encoding and the diagnostic of a
    /// user type left unresolved are checked there too.
    /// </summary>
    [Collection(OtherFoldersLast.Collection)]
    public class HmiCommissioningDriverTests
    {
        static readonly string ShellDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../301_RALROVO/bin/Debug/net48"));

        static T InShellDomain<T>(Func<HmiCommissioningJob, T> run)
        {
            var domain = AppDomain.CreateDomain("SharkPLC IDE HMI base", null, new AppDomainSetup { ApplicationBase = ShellDir });
            try
            {
                // The serializer fills its type table from the domain's assemblies once: one is made there before the
                // HMI base (and its WPF types) is loaded, as ScadaSchemasExportTests does.
                try { domain.CreateInstanceFromAndUnwrap(typeof(RalrovoXmlSerializer).Assembly.Location, typeof(RalrovoXmlSerializer).FullName, false, BindingFlags.Public | BindingFlags.Instance, null, new object[] { new MemoryStream(), null }, null, null); }
                catch (System.Runtime.Serialization.SerializationException) { }
                var job = (HmiCommissioningJob)domain.CreateInstanceFromAndUnwrap(typeof(HmiCommissioningJob).Assembly.Location, typeof(HmiCommissioningJob).FullName);
                return run(job);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        [Fact]
        public void Modbus_driver_reads_and_writes_registers_through_driver_commands()
        {
            using (var peer = new SscpClientTests.SscpPeer())
            {
                peer.DriverCommand = (channel, frame) => frame[0] == 2 ? new byte[] { 0x12, 0x34, 0x56, 0x78 } : new byte[0];
                var read = InShellDomain(job => job.ReadThenWrite(Path.Combine(ShellDir, "RALROVO.SharkPLC.IDE.Hmi.Base.dll"), peer.Port));

                Assert.Equal(new byte[] { 0x12, 0x34, 0x56, 0x78 }, read);
                Assert.Equal(new[] { 0x2A0u, 0x2A0u }, peer.DriverCommands.Select(c => c.Item1));
                Assert.Equal(new byte[] { 2, 5, 0, 9, 0, 2 }, peer.DriverCommands[0].Item2);           // hold registers 10..11 of slave 5
                Assert.Equal(new byte[] { 4, 5, 0, 9, 0xAB, 0xCD }, peer.DriverCommands[1].Item2);    // register 10 set to 0xABCD
            }
        }

        [Fact]
        public void Variable_type_ids_follow_the_HMI_type_numbering()
        {
            var ids = InShellDomain(job => job.TypeIds(Path.Combine(ShellDir, "RALROVO.SharkPLC.IDE.Hmi.Base.dll"),
                "Bool", "Sint", "Usint", "Uint", "Udint", "Word", "Real", "Lword", "Tod", "Dt", "Ltime", "Ldt"));
            Assert.Equal(new[] { 0, 1, 5, 6, 7, 10, 13, 12, 17, 18, 20, 23 }, ids);
        }

        [Fact]
        public void Unknown_inheritance_state_reads_back_as_written()
        {
            Assert.Equal("Unknown", InShellDomain(job => job.UnknownStateReadBack(Path.Combine(ShellDir, "RALROVO.SharkPLC.IDE.Hmi.Base.dll"))));
        }

        [Fact]
        public void Program_links_equal_by_module_name_case_hash_alike()
        {
            Assert.Equal(new[] { true, true }, InShellDomain(job => job.ProgramLinksMainAndMAIN(Path.Combine(ShellDir, "RALROVO.SharkPLC.IDE.Hmi.Base.dll"))));
        }

        [Fact]
        public void A_struct_type_keeps_its_fixed_size_when_saved_and_loaded()
        {
            Assert.Equal(8, InShellDomain(job => job.StructFixedSizeAfterXml(Path.Combine(ShellDir, "RALROVO.SharkPLC.IDE.Hmi.Base.dll"), 8)));
        }

        [Fact]
        public void Array_index_parts_without_indexes_equal_each_other()
        {
            Assert.Equal(new[] { true, true }, InShellDomain(job => job.EmptyArrayIndexPartsEqual(Path.Combine(ShellDir, "RALROVO.SharkPLC.IDE.Hmi.Base.dll"))));
        }

        [Fact]
        public void Two_new_configurations_do_not_share_their_default_users_passwords()
        {
            var first = InShellDomain(job => job.DefaultUsersPasswords(Path.Combine(ShellDir, "RALROVO.SharkPLC.IDE.Hmi.Base.dll")));
            var second = InShellDomain(job => job.DefaultUsersPasswords(Path.Combine(ShellDir, "RALROVO.SharkPLC.IDE.Hmi.Base.dll")));
            Assert.Equal(3, first.Length);
            Assert.NotEqual(first[0], second[0]);   // Admin
            Assert.NotEqual(first[1], second[1]);   // Servis
        }

        [Fact]
        public void Default_users_keep_their_admin_default_and_lock_flags_when_saved_and_loaded()
        {
            var flags = InShellDomain(job => job.DefaultUsersFlagsAfterXml(Path.Combine(ShellDir, "RALROVO.SharkPLC.IDE.Hmi.Base.dll")));
            Assert.Equal(new[] { true, false, true, true }, flags[0]);     // Admin
            Assert.Equal(new[] { false, false, true, false }, flags[1]);   // Servis
            Assert.Equal(new[] { false, true, false, false }, flags[2]);   // Visitor
        }

        [Fact]
        public void A_link_keeps_both_kinds_of_state_mapping_metadata_when_saved_and_loaded()
        {
            Assert.Equal(new[] { "ExternalVariableLinkMetadata_StateMappings True", "ExternalVariableLinkMetadata_HmiStateMappings True" },
                InShellDomain(job => job.LinkMetadataAfterXml(Path.Combine(ShellDir, "RALROVO.SharkPLC.IDE.Hmi.Base.dll"))));
        }

        [Fact]
        public void Lcd_texts_normalize_on_a_device_naming_no_encoding()
        {
            Assert.Equal("T1|", InShellDomain(job => job.NormalizeWithoutEncodings(Path.Combine(ShellDir, "RALROVO.SharkPLC.IDE.Hmi.Base.dll"), "T1|")));
        }

        [Fact]
        public void A_user_type_with_unresolved_parameters_composes_with_an_error()
        {
            Assert.True(InShellDomain(job => job.UnresolvedTypeHasErrors(Path.Combine(ShellDir, "RALROVO.SharkPLC.IDE.Hmi.Base.dll"))));
        }
    }

    public class HmiCommissioningJob : MarshalByRefObject
    {
        /// <summary>Hold registers 10 and 11 of slave 5 on channel 0x2A0 read, then register 10 set to 0xABCD.</summary>
        public byte[] ReadThenWrite(string hmiBasePath, int port)
        {
            var hmiBase = Assembly.LoadFrom(hmiBasePath);
            var driverType = hmiBase.GetType("RALROVO.SharkPLC.IDE.Definitions.HmiCommissioningModel.CommunicationModel.Modbus.ModbusCommissioningDriver");
            var command = driverType.GetMethod("Read").GetParameters()[0].ParameterType;
            var driver = Activator.CreateInstance(driverType);
            using (var client = new SharkTcpClient(512, TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(5)))
            {
                client.Connect(new TcpConnectionParameters("127.0.0.1", port, false, false));
                client.LoginExtended(1, "admin", "secret", null);
                driverType.GetMethod("AttachTransport").Invoke(driver, new object[] { client, (byte)1 });
                var read = (Memory<byte>)driverType.GetMethod("Read").Invoke(driver,
                    new object[] { Enum.Parse(command, "ReadHoldRegister"), 0x2A0u, (byte)5, (ushort)10, (ushort)2, CancellationToken.None });
                driverType.GetMethod("WriteSingleRegister").Invoke(driver, new object[] { 0x2A0u, (byte)5, (ushort)10, (ushort)0xABCD });
                return read.ToArray();
            }
        }

        /// <summary>The ids HmiVariableTypesExtensions gives the named elementary kinds.</summary>
        public int[] TypeIds(string hmiBasePath, params string[] kinds)
        {
            var extensions = Assembly.LoadFrom(hmiBasePath).GetType("RALROVO.Core.Extensions.HmiVariableTypesExtensions");
            var getId = extensions.GetMethods().Single(m => m.Name == "GetVariableTypeId" && m.GetParameters()[0].ParameterType.IsEnum);
            var kind = getId.GetParameters()[0].ParameterType;
            return kinds.Select(k => (int)getId.Invoke(null, new[] { Enum.Parse(kind, k) })).ToArray();
        }

        /// <summary>The number HmiPropertyInheritanceEntryV2 writes for the state Unknown, read back as a state.</summary>
        public string UnknownStateReadBack(string hmiBasePath)
        {
            var entryType = Assembly.LoadFrom(hmiBasePath).GetType("RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.HmiPropertyInheritanceEntryV2");
            var entry = Activator.CreateInstance(entryType);
            var state = entryType.GetProperty("State").PropertyType;
            var written = entryType.GetMethod("ConvertValue", new[] { state }).Invoke(entry, new[] { Enum.Parse(state, "Unknown") });
            return entryType.GetMethod("ConvertValue", new[] { typeof(int) }).Invoke(entry, new[] { written }).ToString();
        }

        /// <summary>Two external program links of modules "Main" and "MAIN": equal, and equal hash codes.</summary>
        public bool[] ProgramLinksMainAndMAIN(string hmiBasePath)
        {
            var linkType = Assembly.LoadFrom(hmiBasePath).GetType("RALROVO.SharkPLC.IDE.Definitions.ExternalProgramLink");
            var main = Activator.CreateInstance(linkType, new object[] { null, "Main" });
            var upper = Activator.CreateInstance(linkType, new object[] { null, "MAIN" });
            return new[] { main.Equals(upper), main.GetHashCode() == upper.GetHashCode() };
        }

        /// <summary>The FixedSize of struct type parameters without fields, written to XML and read back.</summary>
        public int StructFixedSizeAfterXml(string hmiBasePath, int fixedSize)
        {
            const string ns = "http://dev.jalmedor.eu/shark-ide-2";
            var hmiBase = Assembly.LoadFrom(hmiBasePath);
            var parametersType = hmiBase.GetType("RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel.StructTypeParameters");
            var parameters = Activator.CreateInstance(parametersType);
            parametersType.GetProperty("FixedSize").SetValue(parameters, fixedSize);
            parametersType.GetProperty("Fields").SetValue(parameters, Array.CreateInstance(hmiBase.GetType("RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel.Field"), 0));
            var xml = RalrovoXmlSerializer.ToXml(ns, "parameters", (IRalrovoSerializable)parameters, null);
            var read = typeof(RalrovoXmlSerializer).GetMethod("ReadFromXml").MakeGenericMethod(parametersType).Invoke(null, new object[] { ns, "parameters", xml, null, new object[0] });
            return (int)parametersType.GetProperty("FixedSize").GetValue(read);
        }

        /// <summary>
        /// The default users a new controller configuration gets (Admin, Servis, Visitor). Parameters take their factory
        /// and definition manager from the composition container, as the shell composes them; the manager is initialised
        /// by the modules-changed event the module loader publishes at its end.
        /// </summary>
        static object[] DefaultUsers(string hmiBasePath, out Type parametersType)
        {
            parametersType = Assembly.LoadFrom(hmiBasePath).GetType("RALROVO.SharkPLC.IDE.Definitions.UserRightsParameters");
            var appCore = parametersType.BaseType.Assembly;
            var global = appCore.GetType("RALROVO.ApplicationModel.Infrastructure.GlobalContext");
            global.GetProperty("UIContext").SetValue(null, new SynchronizationContext());
            global.GetProperty("Container").SetValue(null, new System.ComponentModel.Composition.Hosting.CompositionContainer(new System.ComponentModel.Composition.Hosting.TypeCatalog(
                appCore.GetType("RALROVO.ApplicationModel.Infrastructure.Document.Factory"), appCore.GetType("RALROVO.ApplicationModel.Infrastructure.Document.DefinitionManager"))));
            var manager = appCore.GetType("RALROVO.ApplicationModel.Infrastructure.Document.DefinitionManager").GetProperty("Current").GetValue(null);
            var modulesChanged = appCore.GetType("RALROVO.ApplicationModel.Definitions.Events.ApplicationEvents").GetField("ModulesChangedEvent").GetValue(null);
            modulesChanged.GetType().GetMethod("Publish").Invoke(modulesChanged, new object[] { false });
            // the manager handles the event on the UI context, which posts it
            SpinWait.SpinUntil(() => (bool)manager.GetType().GetProperty("Initialized").GetValue(manager), 10000);
            return ((System.Collections.IEnumerable)parametersType.GetMethod("GetDefaultData").Invoke(null, null)).Cast<object>().ToArray();
        }

        /// <summary>The passwords of a new configuration's default users.</summary>
        public string[] DefaultUsersPasswords(string hmiBasePath)
        {
            var users = DefaultUsers(hmiBasePath, out Type parametersType);
            return users.Select(u => (string)parametersType.GetProperty("Password").GetValue(u)).ToArray();
        }

        /// <summary>Each default user written to XML and read back: its IsAdmin, IsDefault, IsReadGroupsLocked and IsWriteGroupsLocked.</summary>
        public bool[][] DefaultUsersFlagsAfterXml(string hmiBasePath)
        {
            const string ns = "http://dev.jalmedor.eu/shark-ide-2";
            var users = DefaultUsers(hmiBasePath, out Type parametersType);
            return users.Select(u =>
            {
                var xml = RalrovoXmlSerializer.ToXml(ns, "parameters", (IRalrovoSerializable)u, null);
                var read = typeof(RalrovoXmlSerializer).GetMethod("ReadFromXml").MakeGenericMethod(parametersType).Invoke(null, new object[] { ns, "parameters", xml, null, new object[0] });
                return new[] { "IsAdmin", "IsDefault", "IsReadGroupsLocked", "IsWriteGroupsLocked" }.Select(p => (bool)parametersType.GetProperty(p).GetValue(read)).ToArray();
            }).ToArray();
        }

        /// <summary>A variable link with a state-mappings and an HMI state-mappings metadata, written to XML and read back: each entry's type and whether it has its value.</summary>
        public string[] LinkMetadataAfterXml(string hmiBasePath)
        {
            const string ns = "http://dev.jalmedor.eu/shark-ide-2";
            var hmiBase = Assembly.LoadFrom(hmiBasePath);
            var linkType = hmiBase.GetType("RALROVO.SharkPLC.IDE.Definitions.ExternalVariableLink");
            var link = Activator.CreateInstance(linkType);
            foreach (var name in new[] { "ExternalVariableLinkMetadata_StateMappings", "ExternalVariableLinkMetadata_HmiStateMappings" })
            {
                var metadataType = hmiBase.GetType("RALROVO.SharkPLC.IDE.Definitions." + name);
                var value = Activator.CreateInstance(metadataType.BaseType.GetGenericArguments()[0]);
                linkType.GetMethod("AddMetadata").Invoke(link, new[] { Activator.CreateInstance(metadataType, name, value) });
            }
            RalrovoXmlSerializer.PopulateAbstractObjectIdentificationTable(AppDomain.CurrentDomain);
            var xml = RalrovoXmlSerializer.ToXml(ns, "link", (IRalrovoSerializable)link, null);
            var read = typeof(RalrovoXmlSerializer).GetMethod("ReadFromXml").MakeGenericMethod(linkType).Invoke(null, new object[] { ns, "link", xml, null, new object[0] });
            return ((System.Collections.IEnumerable)linkType.GetProperty("Metadata").GetValue(read)).Cast<object>()
                .Select(m => m.GetType().Name + " " + (m.GetType().GetProperty("Value").GetValue(m) != null)).ToArray();
        }

        /// <summary>The text normalized for an LCD whose capabilities list no encoding and give '|' as the format separator.</summary>
        public string NormalizeWithoutEncodings(string hmiBasePath, string text)
        {
            var normalizerType = Assembly.LoadFrom(hmiBasePath).GetType("RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.HmiTextNormalizer");
            var fromCapabilities = normalizerType.GetConstructors().Single(c => c.GetParameters()[0].ParameterType != typeof(string));
            var capabilitiesType = fromCapabilities.GetParameters()[0].ParameterType;
            // capabilities are parameters, which take their factory from the composition container
            capabilitiesType.BaseType.Assembly.GetType("RALROVO.ApplicationModel.Infrastructure.GlobalContext").GetProperty("Container").SetValue(null, new System.ComponentModel.Composition.Hosting.CompositionContainer(
                new System.ComponentModel.Composition.Hosting.TypeCatalog(capabilitiesType.BaseType.Assembly.GetType("RALROVO.ApplicationModel.Infrastructure.Document.Factory"))));
            var capabilities = Activator.CreateInstance(capabilitiesType);
            capabilities.GetType().GetMethod("SetValueWithSimpleConvert").Invoke(capabilities, new object[] { "capabilities.lcd.formatstringseparatorchar.start", "124", false });
            var normalizer = fromCapabilities.Invoke(new[] { capabilities, "capabilities.lcd" });
            return (string)normalizerType.GetMethod("Normalize").Invoke(normalizer, new object[] { text, null });
        }

        /// <summary>Whether a dataset composing a user type whose parameters are the unresolved placeholder reports an error.</summary>
        public bool UnresolvedTypeHasErrors(string hmiBasePath)
        {
            const string model = "RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel.";
            var hmiBase = Assembly.LoadFrom(hmiBasePath);
            var nodeType = hmiBase.GetType(model + "TypeNode");
            var node = Activator.CreateInstance(nodeType);
            nodeType.GetProperty("Name").SetValue(node, "Pump");
            nodeType.GetProperty("TypeParameters").SetValue(node, hmiBase.GetType(model + "UnresolvedTypeParameters").GetField("Instance").GetValue(null));
            var nodes = (System.Collections.IList)Activator.CreateInstance(typeof(System.Collections.Generic.List<>).MakeGenericType(nodeType));
            nodes.Add(node);
            var instances = Activator.CreateInstance(typeof(System.Collections.Generic.List<>).MakeGenericType(hmiBase.GetType(model + "InstanceModel")));
            var datasetType = hmiBase.GetType(model + "HmiUserDataset");
            var dataset = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(datasetType);
            datasetType.GetMethod("Compose").Invoke(dataset, new[] { nodes, instances, null });
            return (bool)datasetType.GetProperty("HasErrors").GetValue(dataset);
        }

        /// <summary>An array index part with no indexes compared with itself, and a part just loaded (no index list) with it.</summary>
        public bool[] EmptyArrayIndexPartsEqual(string hmiBasePath)
        {
            var partType = Assembly.LoadFrom(hmiBasePath).GetType("RALROVO.SharkPLC.IDE.Definitions.LibraryElementPathLinkParts.ArrayIndexPart");
            var part = partType.GetConstructors().Single(c => c.GetParameters().Length == 2).Invoke(new object[] { null, new int[0] });
            return new[] { part.Equals(part), Activator.CreateInstance(partType).Equals(part) };
        }
    }
}
