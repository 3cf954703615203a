using System;

namespace RALROVO.Domain2.Shared.Permissions
{
    /// <summary>
    /// Simple list of classes to define Permissions and Group, specific to their definition as used in Domain (i.e., localized within the Domain assembly)
    /// </summary>
    public class PermissionDataModel
    {
        /// <summary>
        /// Class represents a wrapper for a Permissions Group used to map PermissionKeys to Locations
        /// </summary>
        public class Group
        {
            /// <summary>
            /// Unique enumerated values for logical permission allowed in the system
            /// </summary>
            public PermissionDataKeys.PermissionGroupKeys Key { get; private set; }
            /// <summary>
            /// Unique Guid for identification of a Permission
            /// </summary>
            public Guid Guid { get; private set; }
            /// <summary>
            /// Name of Permissions Group
            /// </summary>
            public string Name { get; private set; }

            /// <summary>
            /// Name is always the key's member text, for example PermissionGroupKeys.Domain gives
            /// "Domain"; it cannot be set separately.
            /// </summary>
            public Group(Guid guid, PermissionDataKeys.PermissionGroupKeys key) 
            {
                Key = key;
                Guid = guid;
                Name = Key.ToString();
            }
            // for unit test equality checking
            public bool Equals(Group other) 
            {
                // Compares by value over all three fields, not by reference, so two Group
                // instances built from the same Guid and key are equal.
                return (Key == other.Key) &&
                       (Guid == other.Guid) &&
                       (Name == other.Name);
            }
            // for unit test coding
            public Group Copy() 
            {
                // A shallow copy is enough here because every field is a value type or an
                // immutable string.
                return (Group)this.MemberwiseClone();
            }
        }
        /// <summary>
        /// Class represents a wrapper for a Permission Key object in the system.  Implicitly defines:
        ///   - Guid for identifying a Key via the Data Repository
        ///   - Text printable Name of a Key
        ///   - Description (description and clarification of how 
        ///   - Access List of Locations
        /// </summary>
        public class Permission
        {
            /// <summary>
            /// Unique enumerated values for logical permission allowed in the system
            /// </summary>
            public PermissionDataKeys.PermissionKeys Key { get; private set; }
            /// <summary>
            /// Unique Guid for identification of a Permission
            /// </summary>
            public Guid Guid { get; private set; }
            /// <summary>
            /// Name of a Permission as derived from the Key string text up to the first underscore
            /// </summary>
            public string Name { get; private set; }
            /// <summary>
            /// Group for which this permission belongs
            /// </summary>
            public Group PermGroup { get; private set; }
            /// <summary>
            /// Longform description of Permission
            /// </summary>
            public string Description { get; set; }

            public Permission(Guid guid, PermissionDataKeys.PermissionKeys key, Group group)
            {
                Key = key;
                Guid = guid;

                // Takes the text before the first underscore, for example
                // SystemAdmin_ReadDomainDefault gives "SystemAdmin". A key with no underscore
                // would make IndexOf return -1, and Substring would then throw
                // ArgumentOutOfRangeException.
                Name = key.ToString().Substring(0, key.ToString().IndexOf('_'));

                PermGroup = group;
            }
            // for unit test equality checking
            public bool Equals(Permission other)
            {
                // Equality extends into the group, so two permissions that are equal on Key, Guid
                // and Name still differ if their groups differ.
                return (Key == other.Key) &&
                       (Guid == other.Guid) &&
                       (Name == other.Name) &&
                       (PermGroup.Equals(other.PermGroup));
            }
            // for unit test coding
            public Permission Copy()
            {
                Permission cpy = (Permission)this.MemberwiseClone();
                // The group is replaced with its own copy so the clone does not share the Group
                // instance with the original; MemberwiseClone alone would copy only the reference.
                cpy.PermGroup = this.PermGroup.Copy();
                return cpy;
            }
        }
    }
}
