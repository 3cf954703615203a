/*
 * Base for actions: the type id comes from the class's SerializationGuid attribute, and ReadFrom
 * and WriteTo persist nothing unless a subclass overrides them.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    public abstract class ActionBase : IAction
    {
        public abstract string DefaultName { get; }
        
        public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); } }

        public virtual void ReadFrom(IReader reader) { }

        public virtual void WriteTo(IWriter writer) { }
    }
}
