/*
 * Records how each legacy Vision data point, addressed by equipment, group and number, maps to its
 * converted SCADA data point, and which SCADA property stands for each legacy interface number.
 * Callers first register data points and interface mappings, and queue reference value properties
 * and blocks whose targets may not be converted yet. ResolveReferenceValueProperties then looks
 * those queued addresses up and fills in the target data point id and property name. Required
 * value types are collected along the way, and CheckrequiredTypes verifies them afterwards.
 * DataPointTrackers keeps one tracker per project id.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using RALROVO.SCADA.Data.BasicDPProperties;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using RALROVO.SCADA.Data.LegacyDPProperties;
using RALROVO.SCADA.Data.LegacyDPProperties.ValueProperties;
using RALROVO.SCADA.Shared.Data;
using RALROVO.Vision.Proxy.Shared.VisionDataModel;
using DataPoint = RALROVO.Vision.Proxy.Shared.VisionDataModel.DataPoint;

namespace RALROVO.Vision.Proxy.DataConverter.Engine
{
    /// <summary>
    /// Pairs one old data point with its converted data point and holds the
    /// interface-number-to-property table that reference resolution reads.
    /// </summary>
    internal class DataPointMapping
    {
        private readonly DataPoint m_OldDp;
        private readonly RALROVO.SCADA.Shared.Data.DataPoint m_NewDp;
        /// <summary>
        /// Filled only through Add, which uses Dictionary.Add, so registering the same interface
        /// number twice throws.
        /// </summary>
        private Dictionary<int, DPProperty> m_InterfaceNumberToPropertyNameMapping;

        public DataPoint OldDp
        {
            get { return m_OldDp; }
        }

        public RALROVO.SCADA.Shared.Data.DataPoint NewDp
        {
            get { return m_NewDp; }
        }

        public Dictionary<int, DPProperty> InterfaceNumberToPropertyNameMapping
        {
            get { return m_InterfaceNumberToPropertyNameMapping; }
        }

        public DataPointMapping(DataPoint oldDp, RALROVO.SCADA.Shared.Data.DataPoint newDp)
        {
            m_OldDp = oldDp;
            m_NewDp = newDp;
            m_InterfaceNumberToPropertyNameMapping = new Dictionary<int, DPProperty>();
        }

        internal void Add(int interfaceNumber, DPProperty dpProperty)
        {
            m_InterfaceNumberToPropertyNameMapping.Add(interfaceNumber, dpProperty);
        }

        /// <summary>
        /// Gives the new name, the old address built the same way the tracker keys it, and the new
        /// id, so a mapping can be matched to its tracker entry.
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} [{1}] [{2}]", 
                m_NewDp.Name, DataPointTracker.GetRcDpAddr(m_OldDp), m_NewDp.Id);
        }

        /// <summary>
        /// Returns null when the interface number has no registered property; resolution passes
        /// that null on unchanged.
        /// </summary>
        internal string GetPropertyName(int interfaceNumber)
        {
            DPProperty p;
            if (m_InterfaceNumberToPropertyNameMapping.TryGetValue(interfaceNumber, out p))
            {
                return p.Name;
            }

            return null;
        }
    }

    /// <summary>
    /// Holds the legacy address a reference value property points to until every data point has
    /// been converted and the target can be looked up.
    /// </summary>
    internal struct ReferenceValuePropertyDataFor2ndPass
    {
        internal RcAddr RcAddr;

        public ReferenceValuePropertyDataFor2ndPass(RcAddr rcAddr)
        {
            this.RcAddr = rcAddr;
        }

        public override string ToString()
        {
            return string.Format("Ref: {0}", this.RcAddr);
        }
    }

    /// <summary>
    /// Like the plain reference data, but also carries the text that becomes the block's text
    /// comparison condition once the address is resolved.
    /// </summary>
    internal struct ReferenceValuePropertyAndBlockConditionTextDataFor2ndPass
    {
        internal RcAddr RcAddr;
        internal string ConditionText;

        public ReferenceValuePropertyAndBlockConditionTextDataFor2ndPass(RcAddr rcAddr, string conditionText)
        {
            this.RcAddr = rcAddr;
            this.ConditionText = conditionText;
        }

        public override string ToString()
        {
            return string.Format("Ref: {0}: {1}", this.RcAddr, this.ConditionText);
        }
    }

    internal class DataPointTracker
    {
        // Key: oldDp
        private Dictionary<RcDpAddr, DataPointMapping> m_RcAddrMapper;

        /// <summary>
        /// Each pending entry is keyed by the object that receives the resolved target, and Add
        /// throws if the same property or block is queued twice.
        /// </summary>
        private Dictionary<ReferenceValueProperty, ReferenceValuePropertyDataFor2ndPass> m_Reference2ndPassData;
        private Dictionary<Block, ReferenceValuePropertyAndBlockConditionTextDataFor2ndPass> m_BlockReference2ndPassData; 

        /// <summary>
        /// AddRequiredType writes through the indexer, so a later call for the same property
        /// replaces the earlier type.
        /// </summary>
        private Dictionary<DPValueProperty, Type> m_RequiredTypesOfProperties;

        // Key: SCADA Dp ID, Value: Vision Dp
        private Dictionary<Guid, DataPoint> m_VisionDataPointMapping;

        public DataPointTracker()
        {
            m_RcAddrMapper = new Dictionary<RcDpAddr, DataPointMapping>();
            m_Reference2ndPassData = new Dictionary<ReferenceValueProperty, ReferenceValuePropertyDataFor2ndPass>();
            m_BlockReference2ndPassData = new Dictionary<Block, ReferenceValuePropertyAndBlockConditionTextDataFor2ndPass>();
            m_RequiredTypesOfProperties = new Dictionary<DPValueProperty, Type>();
            m_VisionDataPointMapping = new Dictionary<Guid, DataPoint>();
        }

        /// <summary>
        /// The first data point registered for an address or a Guid wins; later ones with the same
        /// key are ignored without error, so their interface mappings go to the first mapping.
        /// </summary>
        public void AddDataPoint(DataPoint oldDp, RALROVO.SCADA.Shared.Data.DataPoint newDp)
        {
            var addr = GetRcDpAddr(oldDp);
            if (!m_RcAddrMapper.ContainsKey(addr))
            {
                m_RcAddrMapper.Add(addr, new DataPointMapping(oldDp, newDp));
            }

            if (!m_VisionDataPointMapping.ContainsKey(oldDp.Guid))
            {
                m_VisionDataPointMapping.Add(oldDp.Guid, oldDp);
            }
        }

        /// <summary>
        /// Builds the tracker's lookup key from the old data point, including its default output
        /// interface.
        /// </summary>
        internal static RcDpAddr GetRcDpAddr(DataPoint oldDp)
        {
            return new RcDpAddr
            {
                Equip = oldDp.Eq,
                Group = oldDp.Gr,
                Number = oldDp.Nm,
                DefaultOutputInterface =  oldDp.OutputInterface
            };
        }

        /// <summary>
        /// Does nothing if the data point was never added, so AddDataPoint must come first or the
        /// interface mapping is lost.
        /// </summary>
        public void AddInterfaceMapping(DataPoint oldDp, int interfaceNumber, DPProperty dpProperty)
        {
            DataPointMapping mapping;
            var addr = GetRcDpAddr(oldDp);
            if (m_RcAddrMapper.TryGetValue(addr, out mapping))
            {
                mapping.Add(interfaceNumber, dpProperty);
            }
        }

        /// <summary>
        /// Returns null when no data point was registered for the address.
        /// </summary>
        internal DataPointMapping GetMapping(int equip, int group, int number)
        {
            var addr = new RcDpAddr(equip, group, number);
            DataPointMapping mapping;

            m_RcAddrMapper.TryGetValue(addr, out mapping);

            return mapping;
        }

        /// <summary>
        /// When found, returns the mapping's live dictionary, so changes to it are stored;
        /// otherwise returns a new empty dictionary that the tracker does not keep.
        /// </summary>
        internal Dictionary<int, DPProperty> GetInterfaceMapping(DataPoint oldDp)
        {
            DataPointMapping mapping;
            var addr = GetRcDpAddr(oldDp);
            if (m_RcAddrMapper.TryGetValue(addr, out mapping))
            {
                return mapping.InterfaceNumberToPropertyNameMapping;
            }

            return new Dictionary<int, DPProperty>();
        }

        /// <summary>
        /// Hands out the tracker's own dictionary rather than a copy.
        /// </summary>
        internal Dictionary<Guid, DataPoint> GetScadaToVisionDatapointMapping()
        {
            return m_VisionDataPointMapping;
        }

        internal void AddRereferenceValuePropertyFor2ndPass(ReferenceValueProperty refProperty, ReferenceValuePropertyDataFor2ndPass dataFor2ndPass)
        {
            m_Reference2ndPassData.Add(refProperty, dataFor2ndPass);
        }

        /// <summary>
        /// Returns null when the parent data point's Id is not a key of the Guid map; otherwise
        /// returns an array, possibly empty, of every queued reference whose address matches that
        /// data point's equipment, group and number and whose referenced property is this one.
        /// Every call scans all queued references.
        /// </summary>
        internal ReferenceValueProperty[] GetReferenceValuePropertiesPointingTo(DPValueProperty dpProperty)
        {
            if (m_VisionDataPointMapping.ContainsKey(dpProperty.ParentDataPoint.Id))
            {
                var vdp = m_VisionDataPointMapping[dpProperty.ParentDataPoint.Id];
                List<ReferenceValueProperty> result = new List<ReferenceValueProperty>();
                if (vdp != null)
                {
                    foreach (var item in m_Reference2ndPassData)
                    {
                        if (vdp.Eq == item.Value.RcAddr.Equip &&
                            vdp.Gr == item.Value.RcAddr.Group &&
                            vdp.Nm == item.Value.RcAddr.Number &&
                            item.Key.ReferencedValueProperty == dpProperty)
                        {
                            result.Add(item.Key);
                        }
                    }
                }
                return result.ToArray();
            }

            return null;
        }

        internal void AddRereferenceValuePropertyFor2ndPass(Block block, ReferenceValuePropertyAndBlockConditionTextDataFor2ndPass dataFor2ndPass)
        {
            m_BlockReference2ndPassData.Add(block, dataFor2ndPass);
        }

        /// <summary>
        /// Must run after all data points and interface mappings are registered. A queued address
        /// with no mapping is skipped and its property stays unresolved. The first exception ends
        /// the pass, wrapped with the failing equipment.group.number.interface address.
        /// </summary>
        internal void ResolveReferenceValueProperties()
        {
            foreach (var kvp in m_Reference2ndPassData)
            {
                try
                {
                    DataPointMapping mapping = GetMapping(
                        (int)kvp.Value.RcAddr.Equip, 
                        (int)kvp.Value.RcAddr.Group, 
                        (int)kvp.Value.RcAddr.Number);
                    if (mapping != null)
                    {
                        // The property name is null when the target data point has no property for
                        // that interface, for example when interface 5 was never mapped.
                        kvp.Key.InitializeReferenceData(
                            mapping.NewDp.Id, 
                            mapping.GetPropertyName((int)kvp.Value.RcAddr.Interface));
                    }
                }
                catch (Exception ex)
                {
                    throw new ApplicationException(string.Format(
                        "Exception during resolving reference value properties: " +
                        "[{0}.{1}.{2}.{3}] Message: {4}",
                        (int)kvp.Value.RcAddr.Equip,
                        (int)kvp.Value.RcAddr.Group,
                        (int)kvp.Value.RcAddr.Number,
                        (int)kvp.Value.RcAddr.Interface,
                        ex.Message));
                }
            }

            // Block entries are resolved the same way, but the result becomes a text comparison
            // condition on the block's definition.
            foreach (var kvp in m_BlockReference2ndPassData)
            {
                try
                {
                    DataPointMapping mapping = GetMapping(
                        (int)kvp.Value.RcAddr.Equip,
                        (int)kvp.Value.RcAddr.Group,
                        (int)kvp.Value.RcAddr.Number);
                    if (mapping != null)
                    {
                        TextComparisonBlockCondition cond = new TextComparisonBlockCondition(
                            mapping.NewDp.Id,
                            mapping.GetPropertyName((int) kvp.Value.RcAddr.Interface),
                            kvp.Value.ConditionText);

                        // The definition is read into a local, changed and assigned back, so the
                        // change reaches the block whether the property returns a copy or a shared
                        // instance.
                        BlockDefinition bd = kvp.Key.BlockDefinition;
                        bd.BlockCondition = cond;
                        kvp.Key.BlockDefinition = bd;
                    }
                }
                catch (Exception ex)
                {
                    throw new ApplicationException(string.Format(
                        "Exception during resolving reference value properties: " +
                        "[{0}.{1}.{2}.{3}] Message: {4}",
                        (int)kvp.Value.RcAddr.Equip,
                        (int)kvp.Value.RcAddr.Group,
                        (int)kvp.Value.RcAddr.Number,
                        (int)kvp.Value.RcAddr.Interface,
                        ex.Message));
                }
            }
        }

        internal void AddRequiredType(DPValueProperty valProp, Type t)
        {
            m_RequiredTypesOfProperties[valProp] = t;
        }

        /// <summary>
        /// Throws on the first property that cannot supply its required type, so later failures are
        /// only reported after the earlier one is dealt with.
        /// </summary>
        internal void CheckrequiredTypes()
        {
            foreach (var kvp in m_RequiredTypesOfProperties)
            {
                if (!kvp.Key.CanGetType(kvp.Value))
                {
                    // When the parent data point carries the legacy address property, the message
                    // includes the equipment.group.number address to make the failing point easy
                    // to find.
                    DPValueProperty vp = kvp.Key.ParentDataPoint.ValueProperties["LegacyRcAddress_V1"];
                    if (vp != null)
                    {
                        LegacyRcAddressingValue value = (vp as LegacyRcAddressingValueProperty).GetTypedValue<LegacyRcAddressingValue>();
                        throw new ArgumentException(String.Format(
                            "Val property {0} from {1} [{2}.{3}.{4}] must be able to return {5}",
                            kvp.Key.Name, kvp.Key.ParentDataPoint.Name,
                            value.DpAddr.Equip, value.DpAddr.Group, value.DpAddr.Number,
                            kvp.Value.FullName));
                    }

                    throw new ArgumentException(String.Format(
                        "Val property {0} from {1} must be able to return {2}",
                        kvp.Key.Name, kvp.Key.ParentDataPoint.Name, kvp.Value.FullName));
                }
            }
        }

        /// <summary>
        /// Returns null when either the data point or the interface is unknown. An interface of -1
        /// means the old data point's default output interface: with OutputInterface 3, the lookup
        /// uses interface 3.
        /// </summary>
        internal DPProperty GetPropertyWithOriginalAddress(int equip, int group, int number, int interf)
        {
            var mapping = GetMapping(equip, group, number);
            if (mapping == null)
            {
                return null;
            }

            if (interf == -1)
            {
                interf = mapping.OldDp.OutputInterface;
            }

            DPProperty p;
            if (mapping.InterfaceNumberToPropertyNameMapping.TryGetValue(interf, out p))
            {
                return p;
            }

            return null;
        }
    }

    /// <summary>
    /// Keeps each project's tracker apart, so addresses from different projects don't collide.
    /// </summary>
    internal class DataPointTrackers
    {
        private Dictionary<Guid, DataPointTracker> m_ProjectsDataPointTrackers;

        public DataPointTrackers()
        {
            m_ProjectsDataPointTrackers = new Dictionary<Guid, DataPointTracker>();
        }

        public void AddDataPointTracker(Guid projectId, DataPointTracker tracker)
        {
            // Adding a tracker for a project id that already has one replaces it.
            m_ProjectsDataPointTrackers[projectId] = tracker;
        }

        /// <summary>
        /// Returns null for a project with no tracker.
        /// </summary>
        public DataPointTracker GetDataPointTracker(Guid projectId)
        {
            DataPointTracker t = null;
            m_ProjectsDataPointTrackers.TryGetValue(projectId, out t);

            return t;
        }
    }
}
