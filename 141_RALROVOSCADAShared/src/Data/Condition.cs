/*
 * Abstract base for conditions that are evaluated with a ConditionList.EvaluationContext.
 * Subclasses supply the evaluation, the element name and the serialization, and TypeId comes from
 * the SerializationGuid attribute on the runtime subclass.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Shared.Data
{
    /// <summary>
    /// Common ancestor of all condition types
    /// </summary>
    public abstract class Condition : IRalrovoSerializable
    {
        /// <summary>
        /// The context is passed through unchanged by ConditionList to each condition it holds.
        /// </summary>
        public abstract bool ConditionHolds(ConditionList.EvaluationContext context);

        public abstract string DefaultName { get; }

        #region Serialization Support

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
