/*
 * Abstract base for block conditions. Block.UpdateBlockStatus calls ConditionHolds to decide the
 * conditional block bits, and Initialize is a no-op hook that lets a subclass resolve what it
 * reads from the data points collection. TypeId comes from the SerializationGuid attribute on the
 * runtime subclass.
 */
using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;

namespace RALROVO.SCADA.Shared.Data
{
    /// <summary>
    /// Common ancestor of all block conditions.
    /// </summary>
    public abstract class BlockCondition : IRalrovoSerializable
    {
        public BlockCondition()
        {
        }

        public abstract bool ConditionHolds();

        /// <summary>
        /// Runs before ConditionHolds is used, so that subclasses can resolve their data point
        /// source first.
        /// </summary>
        internal virtual void Initialize(DataPointsCollection dataPointCollection)
        {
        }

        #region Serialization support

        public virtual string DefaultName
        {
            get
            {
                return "blockCond";
            }
        }

        public Guid TypeId
        {
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(GetType());
            }
        }

        public abstract void ReadFrom(IReader reader);
        public abstract void WriteTo(IWriter writer);

        #endregion
    }
}
