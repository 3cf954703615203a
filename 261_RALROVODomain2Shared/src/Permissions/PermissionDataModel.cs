using System;
using RALROVO.Core.Collections;

namespace RALROVO.Domain2.Shared.Permissions
{
    /// <summary>
    /// Permission model
    /// </summary>
    public class PermissionDataModel
    {
        public PermissionDataModel()
        {
        }

        /// <summary>
        /// Group of (same) permissions
        /// </summary>
        public class Group
        {
            /// <summary>
            /// Setters are private, so the hash code inputs stay fixed after construction and a
            /// Group keeps a stable hash while held in a hash set.
            /// </summary>
            public PermissionDataKeys.PermissionGroupKeys Key { get; private set; }
            public Guid Guid { get; private set; }
            public string Name { get; private set; }

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="guid">Permission's group Guid</param>
            /// <param name="key">Permission's group key</param>
            public Group(Guid guid, PermissionDataKeys.PermissionGroupKeys key)
            {
                this.Key = key;
                this.Guid = guid;
                // Name always mirrors Key, so two groups with the same Guid and Key get the same
                // hash code.
                Name = Key.ToString();
            }

            /// <summary>
            /// Determines whether the specified object is equal to the current object
            /// </summary>
            /// <param name="other">The object to compare with the current object: check key, guid and name</param>
            public bool Equals(Group other) => !Object.ReferenceEquals(other, null) && Key == other.Key && Guid == other.Guid && string.Equals(Name, other.Name);

            /// <summary>
            /// Determines whether the specified object is equal to the current object
            /// </summary>
            /// <param name="obj">Object to compare: check only that it's permission group</param>
            public override bool Equals(object obj) => (obj is Group) && Equals((Group)obj);

            /// <summary>
            /// Serves as a hash function for a particular type
            /// </summary>
            public override int GetHashCode() => HashUtils.CombineHashCodes(Key.GetHashCode(), Guid.GetHashCode(), Name.GetHashCode());

            /// <summary>
            /// Make a copy of the same
            /// </summary>
            public Group Copy() => (Group)MemberwiseClone();
        } // Group

        public enum AppNameReserved
        {
            /// <summary>
            /// AppName falls back to this member's name whenever none is given.
            /// </summary>
            DS2, // each "group" should has its own AppName(s)
        } // AppNameReserved

        /// <summary>
        /// Permission
        /// </summary>
        public class Permission
        {
            private string m_AppName;

            public PermissionDataKeys.PermissionKeys Key { get; private set; }
            public string ExternalAppPermissionKey { get; private set; }
            public Guid Guid { get; private set; }
            public string Name { get; private set; }
            public Group PermGroup { get; private set; }
            public string Description { get; set; }
            public string AppName
            {
                // Both null and empty count as unset, so a permission built with an empty appName
                // reports the default and hashes the same as one built with none.
                get { return !string.IsNullOrEmpty(m_AppName) ? m_AppName : AppNameReserved.DS2.ToString(); }
                private set { m_AppName = value; }
            }

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="guid">Permission's Guid</param>
            /// <param name="key">Permission's key</param>
            /// <param name="group">Permission's group</param>
            /// <param name="externalAppPermissionKey">External key-string for the permission inside "other thing"</param>
            /// <param name="appName">AppName for permission, if external key from another thing, let it be it's AppName</param>
            public Permission(
                        Guid guid,
                        PermissionDataKeys.PermissionKeys key,
                        Group group,
                        string externalAppPermissionKey = null, // if the permission from another "thing" is
                        string appName = null) // and it's AppNames too: x-plugins (distinct, constant domain) support one Apps permissions binding "on top of this Service"
            {
                this.Key = key;

                // For EXTERNAL_AppPermission the Name is the external key string, so a null
                // external key leaves Name null and GetHashCode then throws; other keys ignore
                // externalAppPermissionKey.
                if (key == PermissionDataKeys.PermissionKeys.EXTERNAL_AppPermission)
                {
                    this.ExternalAppPermissionKey = externalAppPermissionKey;
                    Name = externalAppPermissionKey;
                }
                else
                {
                    Name = key.ToString();
                }

                this.Guid = guid;
                PermGroup = group;
                // The raw value is stored as given, and the getter supplies the default when it is
                // read.
                AppName = appName; // otherwise - default DS value
            }

            /// <summary>
            /// Determines whether the specified object is equal to the current object
            /// </summary>
            /// <param name="other">The object to compare with the current object: check key, guid, name, group and app name</param>
            public bool Equals(Permission other) => !Object.ReferenceEquals(other, null) && Key == other.Key && Guid == other.Guid && string.Equals(Name, other.Name) && Object.Equals(PermGroup, other.PermGroup) && string.Equals(AppName, other.AppName);

            /// <summary>
            /// Determines whether the specified object is equal to the current object
            /// </summary>
            /// <param name="obj">Object to compare: check only that it's permission</param>
            public override bool Equals(object obj) => (obj is Permission) && Equals((Permission)obj);

            /// <summary>
            /// Serves as a hash function for a particular type
            /// </summary>
            public override int GetHashCode() => HashUtils.CombineHashCodes(Key.GetHashCode(), Guid.GetHashCode(), Name.GetHashCode(), PermGroup.GetHashCode(), AppName.GetHashCode());

            /// <summary>
            /// Make a copy of the same
            /// </summary>
            public Permission Copy()
            {
                var p = (Permission)this.MemberwiseClone();
                // MemberwiseClone would share the Group reference, so the group is copied as well;
                // Copy also throws when PermGroup is null.
                p.PermGroup = PermGroup.Copy();
                return p;
            }

            /// <summary>
            /// Not equals operator
            /// </summary>
            /// <param name="p1">Permission</param>
            /// <param name="p2">Another permission</param>
            /// <returns>true: if not equal, false if equal</returns>
            public static bool operator !=(Permission p1, Permission p2) => !(p1 == p2);

            /// <summary>
            /// Equals operator
            /// </summary>
            /// <param name="p1">Permission</param>
            /// <param name="p2">Another permission</param>
            /// <returns>true: if equal, false if not equal</returns>
            public static bool operator ==(Permission p1, Permission p2)
            {
                // Null is checked by reference so the comparison does not call back into this
                // operator; two nulls are equal, and a null on the left is never equal to an
                // instance.
                if (Object.ReferenceEquals(p1, null))
                {
                    return Object.ReferenceEquals(p2, null);
                }

                // With a null p2, Equals returns false.
                return p1.Equals(p2);
            }
        } // Permission
    } // PermissionDataModel
} // RALROVO.Domain2.Shared.Permissions
