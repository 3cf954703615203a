/*
 * Key/value model of one permission entry that keeps its Guid and its resolved Permission object
 * in step. Setting either one updates the other's backing field along with the descriptive fields,
 * and Copy also duplicates the resolved permission.
 */
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Permissions;
using System;

namespace RALROVO.Domain2.Shared.DataModel
{
    [System.Diagnostics.DebuggerDisplay("{PermGroup}/{Name}/{State}/{Flag}")]
    public class PermissionInfo : KVDataBase<PermissionInfo, PermissionInfo.PermissionInfoKeys>
    {
        public enum PermissionInfoKeys
        {
            Guid,
            PermGroup,
            Name,
            Domain,
            Flag,
            SourceId,
            State,
            Description,
        }
        /// <summary>
        /// Stored as uint: ROLE 0, DIFF 1, GROUP 2.
        /// </summary>
        public enum PermissionInfoKeys_Flag : uint
        {
            ROLE = 0,
            DIFF,
            GROUP,
        }

        /// <summary>
        /// ENABLE is 0 and DISABLE is 1.
        /// </summary>
        public enum PermissionInfoKeys_State : uint
        {
            ENABLE = 0,
            DISABLE,
        }

        /// <summary>
        /// The Permission setter writes this field directly instead of Guid, which avoids a second
        /// lookup and a call back into the Permission setter.
        /// </summary>
        private Guid? m_Guid;

        public Guid? Guid
        {
            get
            {
                return m_Guid;
            }
            set
            {
                // Only a changed value triggers resolution, so assigning the same Guid twice
                // resolves it once.
                if (m_Guid != value)
                {
                    m_Guid = value;
                
                    if (value != null)
                    {
                        Permission = PermissionDataBase.GetPermission((Guid)value);
                    }
                    else
                    {
                        Permission = null;
                    }
                }
            }
        }
        public string PermGroup { get; set; }
        public string Name { get; set; }
        public Guid? Domain { get; set; }
        /// <summary>
        /// Not nullable, so a new instance reads ROLE until set.
        /// </summary>
        public PermissionInfoKeys_Flag Flag { get; set; }
        public object SourceId { get; set; }
        public PermissionInfoKeys_State? State { get; set; }
        public string Description { get; set; }


        /// <summary>
        /// Flag and SourceId go into the base's read-only key list.
        /// </summary>
        public PermissionInfo() : base()
        {
            m_ReadOnlyKeys.Add(PermissionInfoKeys.Flag);
            m_ReadOnlyKeys.Add(PermissionInfoKeys.SourceId);
        }

        private Permissions.PermissionDataModel.Permission m_Permission;
        public Permissions.PermissionDataModel.Permission Permission
        {
            get
            {
                return m_Permission;
            }
            set
            {
                // A new non-null permission copies its Guid, group name, key enum name and
                // Description into this entry. Clearing it nulls Guid, PermGroup and Name but
                // leaves Description as it was.
                if (m_Permission != value)
                {
                    m_Permission = value;

                    if (value != null)
                    {
                        m_Guid = value.Guid;
                        PermGroup = value.PermGroup.Name;
                        Name = value.Key.ToString();
                        Description = value.Description;
                    }
                    else
                    {
                        m_Guid = null;
                        PermGroup = null;
                        Name = null;
                    }
                }
            }
        }

        public override PermissionInfo Copy()
        {
            // The base copy is followed by its own copy of the permission, which stays null when
            // no permission is set.
            var copy = base.Copy();
            copy.m_Permission = m_Permission == null ? null : m_Permission.Copy();
            return copy;
        }
    }

}
