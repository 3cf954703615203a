/*
 * Abstract root for HMI actions: each derived class supplies its element name, while the
 * serialization type id comes from its SerializationGuid attribute and ReadFrom/WriteTo by default
 * write nothing.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    public abstract class ActionBase : IAction, IRalrovoSerializable
    {
        #region IAction implementation

        public abstract string DefaultName { get; }

        #endregion

        #region IRalrovoSerializable implementation

        public virtual void ReadFrom(IReader reader)
        {
        }

        public virtual void WriteTo(IWriter writer)
        {
        }

        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

        #endregion
    }
}
