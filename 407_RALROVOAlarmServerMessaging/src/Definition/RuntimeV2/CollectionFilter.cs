/*
 * Defines the configuration nodes that produce collections, either by filtering their inputs or,
 * for TreePathApCollection, by naming a tree and path. Every filter derives from CollectionFilter,
 * whose constructor sets Type to Collection, and through ExpressionVariable gets its inputs from
 * its resolved children. Only SimpleStateApFilter and MetadataFilter save their own settings. The
 * other filters store just the inherited node data, so their meaning rests on the class alone.
 * TreePathApCollection derives from Variable instead, so it has no Inputs, and sets Type itself.
 */
using System;
using System.Collections.Generic;
using RALROVO.AlarmServer.Shared.Data;
using RALROVO.Core.VisitorPattern;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.SerializationHelpers;
using Contract = System.Diagnostics.Contracts.Contract;

namespace RALROVO.AlarmServer.Messaging.Definition.RuntimeV2
{
    public abstract class CollectionFilter : ExpressionVariable
    {
        public CollectionFilter()
        {
            Type = VariableType.Collection;
        }
    }

    /// <summary>
    /// Holds two State bit masks, ActiveBits and NonActiveBits. Both default to State.Unknown when
    /// missing from the configuration.
    /// </summary>
    [SerializationGuid("29AE42D7-206B-432f-8E90-AE0829728984")]
    public class SimpleStateApFilter : CollectionFilter
    {
        /// <summary>
        /// Saved under the attribute "act", and NonActiveBits under "nact".
        /// </summary>
        public State ActiveBits = State.Unknown;
        public State NonActiveBits = State.Unknown;

        /// <summary>
        /// The node name used when the configuration does not give one.
        /// </summary>
        protected override string DefaultName { get { return "apStateFilter"; } }
        protected override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            ActiveBits = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "act", State.Unknown);
            NonActiveBits = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "nact", State.Unknown);
        }
        protected override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "act", ActiveBits);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "nact", NonActiveBits);
        }
    }

    [SerializationGuid("02801AE9-AC83-4fee-8DAF-3DF816C76AC1")]
    public class MetadataFilter : CollectionFilter
    {
        /// <summary>
        /// Never null: the initializer creates it, and ReadFrom puts back an empty map whenever the
        /// reader returns null.
        /// </summary>
        private PersistentHashtable<string, string> m_MetaMap = new PersistentHashtable<string, string>();
        /// <summary>
        /// Gives the live map, not a copy. After ReadFrom has run, a dictionary obtained earlier
        /// still points to the old map.
        /// </summary>
        public IDictionary<string, string> MetadataMap
        {
            get { return m_MetaMap; }
        }
        protected override string DefaultName { get { return "apMetaFilter"; } }
        protected override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            // Replaces the whole map rather than filling the existing one.
            m_MetaMap = reader.ReadObject<PersistentHashtable<string, string>>("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "meta");
            if (m_MetaMap == null)
                m_MetaMap = new PersistentHashtable<string, string>();
        }
        protected override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            // An empty map is not written at all. When read back, the null check in ReadFrom turns
            // that into an empty map again.
            if (m_MetaMap.Count > 0)
                writer.WriteObject("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "meta", m_MetaMap);
        }
    }

    /// <summary>
    /// Has no settings. The constructor only runs the base constructor, which sets Type to
    /// Collection.
    /// </summary>
    [SerializationGuid("B94F957B-C320-46ec-B726-360585532C0F")]
    public class BlockFilter : CollectionFilter
    {
        public BlockFilter()
        { }

        protected override string DefaultName { get { return "apBlockFilter"; } }
    }
    [SerializationGuid("86AC8507-4286-475e-8722-30729D3F23BF")]
    public class SmsEnabledFilter : CollectionFilter
    {
        protected override string DefaultName { get { return "apSmsEnFilter"; } }
    }

    [SerializationGuid("6951A6B9-F777-4b2c-9BAA-3736E70FCEFC")]
    public class SmsNonEnabledFilter : CollectionFilter
    {
        protected override string DefaultName { get { return "apSmsNonEnFilter"; } }
    }

    [SerializationGuid("BF02EF30-DEA6-4d7b-A6B5-050E837D911C")]
    public class ComplementFilter : CollectionFilter
    {
        protected override string DefaultName { get { return "complFilter"; } }
    }

    [SerializationGuid("69C0B93D-6A45-43aa-A72C-90AFCAF5BCBF")]
    public class ChangeAccumulatorFilter : CollectionFilter
    {
        protected override string DefaultName { get { return "accumulateChange"; } }
    }


    /// <summary>
    /// Chooses access points by tree id and path. It is a Variable and not a CollectionFilter, so
    /// it has no inputs, and it sets the Collection type in its own constructor.
    /// </summary>
    [SerializationGuid("52FAB1B7-3E21-4dd8-9138-AE71FA541125")]
    public class TreePathApCollection : Variable
    {
        public string TreeId;
        public string Path;
        protected override string DefaultName { get { return "apSet"; } }
        public TreePathApCollection()
        {
            Type = VariableType.Collection;
        }
        protected override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            // A missing "tid" or "path" is read as an empty string, not null.
            TreeId = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "tid", string.Empty);
            Path = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "path", string.Empty);
        }
        protected override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "tid", TreeId);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "path", Path);
        }
    }
}
