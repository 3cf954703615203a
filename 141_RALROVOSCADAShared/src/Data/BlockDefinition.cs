using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Shared.Data
{
    /// <summary>
    /// Defines how the <see cref="Block"/> works.
    /// </summary>
    [SerializationGuid("C0A62012-52CA-4ab5-8211-085BA96AC57B")]
    public struct BlockDefinition : IRalrovoSerializable
    {
        private const string XmlNamespace = "http://dev.example/scada/datapoints";

        /// <summary>
        /// The all-default value: no restrictions and no condition.
        /// </summary>
        public static readonly BlockDefinition Default = new BlockDefinition();

        /// <summary>
        /// The restriction for this block.
        /// </summary>
        public BlockRestrictions Restrictions;

        /// <summary>
        /// If this block is (theoretically) enabled at all (the actual status depends also on the block condition),
        /// these fields define, if the block can be enabled (in any means) with this condition or not at all.
        /// </summary>
        public BlockCondition BlockCondition;

        /// <summary>
        /// Tells about the block definition.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Restrictions: {0}", Restrictions);
        }

        #region Serialization support
        public Guid TypeId
        {
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(GetType());
            }
        }

        public string DefaultName
        {
            get
            {
                return "def";
            }
        }

        public void ReadFrom(IReader reader)
        {
            // A missing attribute falls back to Undefined, which allows no blocks at all.
            Restrictions = reader.ReadValueAsAttribute(XmlNamespace, "restrictions", Default.Restrictions);
            // A missing element or one of another type gives null, which means the block has no
            // condition.
            BlockCondition = reader.ReadAbstractObject(XmlNamespace, "blockCond") as BlockCondition;
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute(XmlNamespace, "restrictions", Restrictions, Default.Restrictions);
            // The condition is written only when it is present, which matches the null read back
            // on load.
            if (BlockCondition != null)
            {
                writer.WriteAbstractObject(XmlNamespace, "blockCond", BlockCondition);
            }
        }
        #endregion
    }
}
