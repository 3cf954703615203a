/*
 * A catalogue of hardware device prototypes, together with the per-protocol parameter templates,
 * uploaders, device extensions and server variable exporters that MEF supplies. The constructor
 * composes the object against the global container. It turns each imported factory prototype whose
 * ItemId is "device" into an internal, read-only Item and merges it into a list kept unique by
 * prototype id. Lookups filter that list by protocol, name, id, manufacturer and model, or
 * firmware version. Entries may be lightweight, carrying only a source path;
 * ProceedWithFullLoadIfRequired loads such a file under a lock and swaps the full entry into the
 * list. Compound prototypes are held in a separate list.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Logging;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Definitions.SettingsModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Xml;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    [Export]
    public class DevicePrototypeFactory
    {
        private static readonly RalrovoTraceSource m_Trace = TraceManager.Get(typeof(DevicePrototypeFactory), "hwlib", "modeldeclaration", "debug");
        /// <summary>
        /// Evaluated during type initialization: asking the container for exports builds the
        /// instance through the internal constructor. Current returns element 0, so it throws
        /// IndexOutOfRangeException if the container exports none.
        /// </summary>
        public static readonly DevicePrototypeFactory[] m_Current = GlobalContext.Container.GetExportedValues<DevicePrototypeFactory>().ToArray();

        [ImportMany]
        private Protocol[] m_Protocols;

        [ImportMany]
        private ProtocolUploader[] m_ProtocolUploaders;

        [ImportMany]
        private DeviceParameters[] m_ParametersPrototypes;

        [ImportMany]
        private IDeviceExtension[] m_DeviceExtensions;

        [ImportMany]
        private DataPointParameters[] m_DataPointParametersPrototypes;

        [ImportMany]
        private GroupParameters[] m_GroupParametersPrototypes;



        /// <summary>
        /// Prototypes exported under "hwprototype" arrive either one by one or as whole
        /// collections. The constructor flattens both forms into one sequence.
        /// </summary>
        [ImportMany("hwprototype")]
        private FactoryPrototype[] m_ImportedPrototypes;

        [ImportMany("hwprototype")]
        private IEnumerable<FactoryPrototype>[] m_ImportedPrototypes2;

        /// <summary>
        /// Compound prototypes use the same contract name and the same two export shapes as the
        /// device prototypes above.
        /// </summary>
        [ImportMany("hwprototype")]
        private CompoundDevicePrototype[] m_ImportedCompoundPrototypes;

        [ImportMany("hwprototype")]
        private IEnumerable<CompoundDevicePrototype>[] m_ImportedCompoundPrototypes2;

        [ImportMany]
        private IServerVariableExporter[] m_ServerVariableExporters;

        /// <summary>
        /// After AddPrototypes, no two entries share a prototype id under m_Comparer.
        /// ProceedWithFullLoadIfRequired replaces entries in place, so readers of Prototypes see a
        /// live view of this list.
        /// </summary>
        private readonly List<Item> m_Prototypes = new List<Item>();
        private readonly List<CompoundDevicePrototype> m_CompoundPrototypes = new List<CompoundDevicePrototype>();

        public IEnumerable<Item> Prototypes => m_Prototypes.AsReadOnly();

        public IEnumerable<Protocol> Protocols => m_Protocols;

        public IEnumerable<ProtocolUploader> ProtocolUploaders => m_ProtocolUploaders;

        public IEnumerable<IDeviceExtension> DeviceExtensions => m_DeviceExtensions;

        public IEnumerable<CompoundDevicePrototype> CompoundPrototypes => m_CompoundPrototypes.AsReadOnly();

        public static DevicePrototypeFactory Current => m_Current[0];

        /// <summary>
        /// Only ProceedWithFullLoadIfRequired takes this lock.
        /// </summary>
        private object m_Lock = new object();

        /// <summary>
        /// Treats two items as equal when their PrototypeIdProperty values match. AddPrototypes
        /// relies on it to detect and merge duplicates.
        /// </summary>
        private IEqualityComparer<Item> m_Comparer = PropertyEqualityComparer.Create<Item, string>(null, DevicePrototypeProperties.PrototypeIdProperty);

        internal DevicePrototypeFactory()
        {
            // Must run first: the ImportMany fields stay null until composition fills them, and
            // every step below reads them.
            AttributedModelServices.ComposeParts(GlobalContext.Container, this);

            AddPrototypes(
                m_ImportedPrototypes.Concat(
                m_ImportedPrototypes2.SelectMany(x => x)
                ));

            // Compound prototypes are added as imported, with no id filtering or duplicate check.
            m_CompoundPrototypes.AddRange(
                m_ImportedCompoundPrototypes.Concat(
                    from col in m_ImportedCompoundPrototypes2
                    from x in col
                    select x));

            m_Trace.TraceInformation("HW PROTOTYPES:\n{0}", string.Join(Environment.NewLine, m_Prototypes.Select(x => DevicePrototypeProperties.PrototypeIdProperty.Get(x))));
        }

        public IEnumerable<Item> GetDevices(Func<Item, bool> predicate)
        {
            return m_Prototypes.Where(predicate);
        }

        public IEnumerable<Item> GetDevicesByProtocol(Protocol protocol)
        {
            // Case-insensitive match on the protocol name. The query is deferred, so a null
            // protocol throws only when the result is enumerated.
            return GetDevices(x => string.Compare(DevicePrototypeProperties.ProtocolIdProperty.Get(x), protocol.Name, StringComparison.InvariantCultureIgnoreCase) == 0);
        }

        public Item GetDeviceByName(string name)
        {
            // Exact, case-sensitive name match; the first hit in list order wins.
            return m_Prototypes.FirstOrDefault(x => x.GetName() == name);
        }

        public Item GetDeviceByPrototypeId(string prototypeid)
        {
            // Prototype ids compare case-insensitively here, unlike GetCompoundPrototypeById,
            // which uses plain ==.
            return m_Prototypes.FirstOrDefault(x => string.Compare(DevicePrototypeProperties.PrototypeIdProperty.Get(x), prototypeid, StringComparison.InvariantCultureIgnoreCase) == 0);
        }

        public Item GetNewestVersion(Item device)
        {
            if (device.TypeId != "device")
            {
                throw new ArgumentException("Item " + device.GetName() + " is " + device.TypeId + ", required type: device.");
            }

            var manufacturerid = DevicePrototypeProperties.ManufacturerIdProperty.Get(device);
            var modelid = DevicePrototypeProperties.ModelIdProperty.Get(device);

            // Keeps items with the same manufacturer and model as the argument and returns the one
            // with the highest PrototypeVersionIdProperty. It returns null if none match.
            return m_Prototypes.
            Where(p => DevicePrototypeProperties.ManufacturerIdProperty.Get(p) == manufacturerid
                    && DevicePrototypeProperties.ModelIdProperty.Get(p) == modelid).
            OrderByDescending(p => DevicePrototypeProperties.PrototypeVersionIdProperty.Get(p)).
            FirstOrDefault();
        }

        public Item GetDeviceWithVersion(Protocol protocol, Func<Item, bool> predicate, uint version, bool preferReleaseStatus = false)
        {
            var devices = m_Prototypes.
            Where(y => (protocol == null || string.Compare(DevicePrototypeProperties.ProtocolIdProperty.Get(y), protocol.Name, StringComparison.InvariantCultureIgnoreCase) == 0)
                    && predicate(y)).
            Select(y =>
            {
                // A missing or unparsable firmware version becomes 0, so such prototypes qualify
                // for every requested version.
                var ver = 0U;
                try { ver = XmlConvert.ToUInt32(DevicePrototypeProperties.VersionIdProperty.Get(y)); }
                catch { }
                return Tuple.Create(ver, y);
            });

            // Picks the highest firmware version not above the request. For example, with
            // prototypes at 1, 3 and 5 and a request for 4, the group for 3 is chosen. GroupBy
            // keeps the sorted order, so LastOrDefault yields the highest key.
            var firmwareGroup = devices.Where(y => version >= y.Item1).OrderBy(y => y.Item1).GroupBy(y => y.Item1).LastOrDefault();
            Item prototype = null;
            if (firmwareGroup != null)
            {
                // Within that firmware, takes the newest prototype version. When
                // preferReleaseStatus is set, non-release entries are dropped first; if none
                // remain, the result is null.
                var newestEntry = firmwareGroup.OrderBy(y => DevicePrototypeProperties.PrototypeVersionIdProperty.Get(y.Item2)).
                Where(y => !preferReleaseStatus || DevicePrototypeProperties.StatusProperty.Get(y.Item2) == LibraryElementStatus.Release).LastOrDefault();
                if (newestEntry != null)
                    prototype = newestEntry.Item2;
            }
            //Accepter ny firmware: Brug en nyere rcl-version i stedet hvis indstilling viser dette.
            if (prototype == null && SolutionSettingsProperties.AcceptNewerFirmwareOfHwPrototype.Get(SettingsService.Current.Settings))
            {
                // Fallback to the lowest firmware above the request. For example, with prototypes
                // at 5 and 7 and a request for 4, the group for 5 is chosen. The devices query is
                // deferred, so the protocol filter and predicate run again here.
                var newerFirmwareGroup = devices.Where(y => version < y.Item1).OrderBy(y => y.Item1).GroupBy(y => y.Item1).FirstOrDefault();
                if (newerFirmwareGroup != null)
                {
                    var newestEntry = newerFirmwareGroup.OrderBy(y => DevicePrototypeProperties.PrototypeVersionIdProperty.Get(y.Item2)).
                        Where(y => !preferReleaseStatus || DevicePrototypeProperties.StatusProperty.Get(y.Item2) == LibraryElementStatus.Release).LastOrDefault();
                    if (newestEntry != null)
                        prototype = newestEntry.Item2;
                }
            }

            if (prototype == null) return null;

            // The chosen entry may be lightweight, so it is fully loaded before being returned.
            var item = ProceedWithFullLoadIfRequired(prototype);
            return item;
        }

        public IEnumerable<Item> GetDevicesWithVersion(Protocol protocol, Func<Item, bool> predicate, uint version, bool preferReleaseStatus)
        {
            // Groups candidates by "manufacturer.model". For each group, it keeps the highest
            // firmware not above the request, then the newest prototype version, release-only if
            // preferred. Groups with nothing left are dropped. Unlike GetDeviceWithVersion, this
            // method has no newer-firmware fallback and does not trigger a full load.
            var result = from devGroup in from dev in m_Prototypes
                                          where (protocol == null || string.Compare(DevicePrototypeProperties.ProtocolIdProperty.Get(dev), protocol.Name, StringComparison.InvariantCultureIgnoreCase) == 0)
                                              && predicate(dev)
                                          group dev by DevicePrototypeProperties.ManufacturerIdProperty.Get(dev) + "." +
                 DevicePrototypeProperties.ModelIdProperty.Get(dev)
                         let currentHw = (from dev1 in devGroup
                                          let hwVersion = XmlConvert.ToUInt32(DevicePrototypeProperties.VersionIdProperty.Get(dev1))
                                          orderby hwVersion
                                          where version >= hwVersion
                                          group dev1 by hwVersion).LastOrDefault()
                         // Return the newest release version in a devicegroup
                         select currentHw == null ? null : (from g in currentHw
                                                            orderby DevicePrototypeProperties.PrototypeVersionIdProperty.Get(g)
                                                            select g).LastOrDefault(y => !preferReleaseStatus || DevicePrototypeProperties.StatusProperty.Get(y) == LibraryElementStatus.Release)
                         into x
                         where x != null
                         select x;

            return result ?? new Item[0];
        }

        public Item ProceedWithFullLoadIfRequired(Item prototype)
        {
            lock (this.m_Lock)
            {
                var protoid = DevicePrototypeProperties.PrototypeIdProperty.Get(prototype);
                // Looks up the entry now in the catalogue by id, because an earlier call may
                // already have replaced the instance passed in.
                var existingItem = GetDeviceByPrototypeId(protoid);

                //Se om den allerede er indlæst
                if (string.IsNullOrEmpty(DevicePrototypeProperties.PrototypeSourcePathForFullLoad.Get(existingItem)))
                {
                    prototype = existingItem;
                    return prototype;
                }

                //Indlæs prototypen
                var fullFileName = DevicePrototypeProperties.PrototypeSourcePathForFullLoad.Get(prototype);
                if (fullFileName != "")
                {
                    // The flag passed on is the argument's user-prototype flag, so the loaded item
                    // keeps its user or factory origin.
                    var factoryPrototype = PersistentPrototypeManager.Current.LoadFactoryPrototypeFromFile(new FileInfo(fullFileName), DevicePrototypeProperties.IsUserPrototypeProperty.Get(prototype), true);

                    var newprototype = MakePrototype(new FactoryPrototype[] { factoryPrototype });

                    // Swaps the lightweight entry for the fully loaded one. This happens under the
                    // lock, so two callers cannot both load the same file.
                    // If instantiation fails, MakePrototype yields nothing, so the lightweight
                    // entry stays in the catalogue and null is returned.
                    var loadedPrototype = newprototype.FirstOrDefault();
                    if (loadedPrototype != null)
                    {
                        m_Prototypes.Remove(prototype);
                        m_Prototypes.Add(loadedPrototype);
                    }
                    prototype = loadedPrototype;
                }
            }
            // If the path was empty, the argument is returned unchanged.
            return prototype;
        }

        public DeviceParameters GetNewDeviceParams(Protocol proto)
        {
            // Templates are matched by == on the protocol object. A protocol with no template gets
            // DummyDeviceParameters instead of an error.
            var prototype = m_ParametersPrototypes.FirstOrDefault(x => x.DefiningProtocol == proto);
            if (prototype == null)
            {
                prototype = new DummyDeviceParameters();
            }
            // The caller gets Clone() of the template, not the shared imported instance.
            return (DeviceParameters)prototype.Clone();
        }

        public DataPointParameters GetNewDataPointParams(Protocol proto)
        {
            // First throws InvalidOperationException when no data point template exists for the
            // protocol; unlike device parameters, there is no fallback.
            return (DataPointParameters)m_DataPointParametersPrototypes.First(x => x.DefiningProtocol == proto).Clone();
        }

        public GroupParameters GetNewGroupParams(Protocol proto)
        {
            // Same rule as data points: a protocol without a group template throws.
            return (GroupParameters)m_GroupParametersPrototypes.First(x => x.DefiningProtocol == proto).Clone();
        }

        private IEnumerable<Item> MakePrototype(IEnumerable<FactoryPrototype> prototypes)
        {
            // The Select is deferred, so each enumeration instantiates again. Both callers
            // materialize the result once, with ToList or FirstOrDefault.
            return prototypes.Select(proto =>
                   {
                       try
                       {
                           return proto.Instantiate<Item>(
                               item => ItemProperties.IsInternalProperty.Set(item, true),
                               item =>
                               {
                                   // Only device items exchange metadata. Other items still become
                                   // read-only below.
                                   if (item.IsItem("device"))
                                   {
                                       DeviceProperties.IsPrototype.Set(item, true);
                                       // Version, model, protocol and status are copied from the
                                       // built item onto the factory prototype. The user flag and
                                       // full-load source path go the other way, from prototype to
                                       // item.
                                       DevicePrototypeProperties.VersionIdProperty.Set(proto, DevicePrototypeProperties.VersionIdProperty.Get(item));
                                       DevicePrototypeProperties.PrototypeVersionIdProperty.Set(proto, DevicePrototypeProperties.PrototypeVersionIdProperty.Get(item));
                                       DevicePrototypeProperties.ManufacturerIdProperty.Set(proto, DevicePrototypeProperties.ManufacturerIdProperty.Get(item));
                                       DevicePrototypeProperties.ModelIdProperty.Set(proto, DevicePrototypeProperties.ModelIdProperty.Get(item));
                                       DevicePrototypeProperties.ProtocolIdForFactoryPrototypeProperty.Set(proto, DevicePrototypeProperties.ProtocolIdProperty.Get(item));
                                       DevicePrototypeProperties.IsUserPrototypeProperty.Set(item, DevicePrototypeProperties.IsUserPrototypeProperty.Get(proto));
                                       DevicePrototypeProperties.StatusProperty.Set(proto, DevicePrototypeProperties.StatusProperty.Get(item));
                                       DevicePrototypeProperties.PrototypeSourcePathForFullLoad.Set(item, DevicePrototypeProperties.PrototypeSourcePathForFullLoad.Get(proto));
                                   }

                                   ItemProperties.IsReadonlyProperty.Set(item, true);
                               });
                       }
                       catch (Exception exc)
                       {
                           // A failing prototype is reported and turned into null, and the Where
                           // below removes it. One bad prototype therefore does not stop the rest
                           // of the batch.
                           CommonTaskHelpers.EmitTrace(SharkIdeInfTraceTags.RuntimeEngine, GT._("HW library error"), GT._("Can't create an instance of the prototype:\n{0}"), exc.ToString());
                           return null;
                       }
                   }).Where(result => result != null);
        }

        public void AddPrototypes(IEnumerable<FactoryPrototype> prototypeTemplates)
        {
            var devicePrototypes = new List<FactoryPrototype>();
            foreach (var proto in prototypeTemplates)
            {
                // Only templates whose ItemId is "device", ignoring case, are instantiated; every
                // other template is dropped.
                if (String.Equals(proto.ItemId, "device", StringComparison.InvariantCultureIgnoreCase))
                {
                    devicePrototypes.Add(proto);
                }
            }

            var prototypes = MakePrototype(devicePrototypes).ToList();

            // Collects batch items whose id is already in the catalogue, and repeats within the
            // batch, only so they can be logged.
            var duplicates = prototypes.Intersect(m_Prototypes, m_Comparer).Concat(prototypes.Except(prototypes.Distinct(m_Comparer))).ToList();
            // Union with the id comparer keeps the first occurrence, and the batch comes first, so
            // new items override existing ones. For example, a batch of A1, A2, B merged into a
            // catalogue of B0, C gives A1, B, C.
            var mergedPrototypes = prototypes.Union(m_Prototypes, m_Comparer).ToList();

            m_Prototypes.Clear();
            m_Prototypes.AddRange(mergedPrototypes);

            // Emitted at error level on every call, even when the duplicate list is empty.
            m_Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "HW PROTOTYPES, found duplicates:\n{0}",
                string.Join(Environment.NewLine, duplicates.Select(x => DevicePrototypeProperties.PrototypeIdProperty.Get(x))));
            m_Trace.TraceInformation("HW PROTOTYPES:\n{0}",
                string.Join(Environment.NewLine, prototypes.Select(x => DevicePrototypeProperties.PrototypeIdProperty.Get(x))));
        }

        public void AddPrototypes(params FactoryPrototype[] prototypeTemplates)
        {
            // The cast selects the IEnumerable overload; without it, this call would bind back to
            // the params overload.
            AddPrototypes((IEnumerable<FactoryPrototype>)prototypeTemplates);
        }

        public IServerVariableExporter GetServerVariableExporter(Protocol protocol, LibraryElement varType)
        {
            // Null protocol or null type yields null. Exporters match on the protocol name with
            // case-sensitive ==, and the first one whose Match accepts the type is returned.
            if (protocol != null && varType != null)
                return m_ServerVariableExporters.Where(x => x.DefiningProtocol.Name == protocol.Name).FirstOrDefault(x => x.Match(varType));
            return null;
        }

        public CompoundDevicePrototype GetCompoundPrototypeById(string prototypeId)
        {
            // Exact, case-sensitive id comparison; the first match in import order wins.
            return m_CompoundPrototypes.FirstOrDefault(proto => CompoundDevicePrototypeProperties.PrototypeIdProperty.Get(proto) == prototypeId);
        }

        public IEnumerable<CompoundDevicePrototype> GetCompoundPrototypesByProtocol(Protocol protocol)
        {
            // Case-insensitive protocol match; a null protocol throws when the result is
            // enumerated.
            return m_CompoundPrototypes.Where(proto => string.Equals(CompoundDevicePrototypeProperties.ProtocolIdProperty.Get(proto), protocol.Name, StringComparison.InvariantCultureIgnoreCase));
        }
    }
}
