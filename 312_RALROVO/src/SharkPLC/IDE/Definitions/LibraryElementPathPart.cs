/*
 * Abstract base for one step of a LibraryElementPathLink. It exposes the step's library element
 * type and name and leaves cloning, serialization, hashing and equality to subclasses. Equals
 * accepts only other LibraryElementPathPart instances and passes them to EqualsImpl. TypeId is
 * read from the concrete type's SerializationGuid attribute.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using System;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    public abstract class LibraryElementPathPart : PropertyChangedNotifierBase, IRalrovoSerializable, ICloneable
    {
        public abstract LibraryElement Type { get; }
        public abstract IIdentifier NameIdentifier { get; }

        public string DefaultName => GetType().Name;
        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

        public abstract object Clone();
        public abstract void ReadFrom(IReader reader);
        public abstract void WriteTo(IWriter writer);
        public override int GetHashCode() => GetHashCodeImpl();
        public override bool Equals(object obj) => obj is LibraryElementPathPart && EqualsImpl(obj as LibraryElementPathPart);

        protected abstract int GetHashCodeImpl();
        protected abstract bool EqualsImpl(LibraryElementPathPart other);
    }
}
