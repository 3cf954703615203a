using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// Base class of all serializable value transformations, providing common functionality.
    /// </summary>
    public abstract class TransformBase : IRalrovoSerializable
    {
        /// <inheritdoc />
        public abstract string DefaultName { get; }

        /// <inheritdoc />
        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

        /// <inheritdoc />
        public virtual void ReadFrom(IReader reader)
        {
        }

        /// <inheritdoc />
        public virtual void WriteTo(IWriter writer)
        {
        }
    }
}
