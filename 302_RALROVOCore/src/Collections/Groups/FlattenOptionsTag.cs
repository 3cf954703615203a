/*
 * Stores one flag, KeepEmptyFolder, as a tag that can write itself as a single attribute, read
 * itself back, and merge with another tag of the same type. WriteTo and ReadFrom use the same
 * namespace and attribute name. Changing either one alone stops a written tag from reading back.
 */
namespace RALROVO.Core.Collections.Groups
{
    #region .net

    using System;

    using RALROVO.Core.Extensibility;
    using RALROVO.Core.Persistence.Serialization;

    #endregion

    [SerializationGuid("27B2F09C-4AA9-4D54-A69E-EFAD10F1058C")]
    public struct FlattenOptionsTag : ITag, IRalrovoSerializable
    {
        // Implementation of ITag
        public String DefaultName
        {
            get { return "fot"; }
        }

        // Implementation of IRalrovoSerializable
        public Guid TypeId
        {
            // The id is read from the SerializationGuid attribute on the runtime type, so it
            // always follows the attribute placed on the struct.
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }

        // Serialization properties
        public Boolean KeepEmptyFolder;

        #region Implementation of IRalrovoSerializable and ITag

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute("http://dev.sample-vendor.example/groups", "keepEmptyFolder", this.KeepEmptyFolder, false);
        }

        public void ReadFrom(IReader reader)
        {
            this.KeepEmptyFolder = reader.ReadValueAsAttribute("http://dev.sample-vendor.example/groups", "keepEmptyFolder", false);
        }

        public Boolean Merge(ITag other)
        {
            if (other is FlattenOptionsTag)
            {
                var otherTag = (FlattenOptionsTag)other;

                // Merging ORs the flags: if either tag keeps empty folders, the result does. This
                // is a struct, so only the storage the call was made on changes.
                this.KeepEmptyFolder |= otherTag.KeepEmptyFolder;
                return true;
            }
            // Any other tag type is refused with false, and this tag stays unchanged.
            return false;
        }

        #endregion
    }
}
