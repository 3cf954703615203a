/*
 * Describes one permission attached to a role, group or per-user difference, linked to a
 * Permission definition from the shared permission catalogue. Setting Guid looks the definition
 * up. Setting Permission fills Guid, group, name, description and application name from it, so the
 * two stay paired. AppName falls back to the reserved DS2 name when empty, and Copy duplicates the
 * linked definition.
 */
using RALROVO.Domain2.Shared.Permissions;
using static RALROVO.Domain2.Shared.Permissions.PermissionDataModel;
using System;
using System.Diagnostics;

namespace RALROVO.Domain2.Shared.DataModel
{
    [DebuggerDisplay("{PermGroup}/{Name}/{State}/{Flag}")]
    public class PermissionInfo : KVDataBase<PermissionInfo, PermissionInfo.PermissionInfoKeys>
    {
        /// <summary>
        /// ROLE is 0, so a new instance reports ROLE until Flag is assigned.
        /// </summary>
        public enum PermissionInfoKeys_Flag : uint
        {
            ROLE = 0,
            DIFF = 1,
            GROUP = 2,
        }

        public enum PermissionInfoKeys_State : uint
        {
            ENABLE = 0,
            DISABLE = 1
        }

        public enum PermissionInfoKeys
        {
            Guid = 0,

            PermGroup = 1,
            Name = 2,

            Domain = 3,
            DomainName = 4,

            Flag = 5,
            SourceId = 6,

            State = 7,
            Description = 8,
            AppName = 9
        }

        public PermissionInfo()
        {
            m_ReadOnlyKeys.Add(PermissionInfoKeys.Flag);
            m_ReadOnlyKeys.Add(PermissionInfoKeys.SourceId);
        }

        private Nullable<Guid> m_Guid;
        public Nullable<Guid> Guid
        {
            get { return m_Guid; }
            set
            {
                // Only a changed value triggers the lookup; if the lookup yields null while a
                // Permission was set, the Permission setter also clears m_Guid, so the new Guid
                // does not stick.
                if (m_Guid != value)
                {
                    m_Guid = value;

                    if (value.HasValue)
                        Permission = AllPermissionDataBase.GetPermission(value.Value);
                    else
                        Permission = null;
                }
            }
        }

        public string PermGroup { get; set; }
        public string Name { get; set; }

        public Nullable<Guid> Domain { get; set; }
        public string DomainName { get; set; }

        public PermissionInfoKeys_Flag Flag { get; set; }
        public object SourceId { get; set; }

        public Nullable<PermissionInfoKeys_State> State { get; set; }
        public string Description { get; set; }

        private string m_AppName;
        public string AppName
        {
            get
            {
                // Null and empty both fall back to the DS2 member's name, so this getter never
                // returns null or empty; the Permission setter's null assignment reads back as
                // "DS2".
                var from_Description = string.IsNullOrEmpty(m_AppName) ? null : m_AppName;
                return from_Description ?? AppNameReserved.DS2.ToString();
            }
            set { m_AppName = value; }
        }

        private Permission m_Permission;
        public Permission Permission
        {
            get { return m_Permission; }
            set
            {
                if (m_Permission != value)
                {
                    m_Permission = value;

                    if (value != null)
                    {
                        /*
                         * m_Guid is assigned directly to avoid re-entering the Guid setter.
                         */

                        m_Guid = value.Guid;
                        PermGroup = value.PermGroup.Name;
                        // External application permissions take their name from
                        // ExternalAppPermissionKey, all others from the enum member name of Key.
                        Name = (value.Key == PermissionDataKeys.PermissionKeys.EXTERNAL_AppPermission) ?
                                value.ExternalAppPermissionKey : value.Key.ToString();
                        Description = value.Description;
                        AppName = value.AppName;
                    }
                    else
                    {
                        m_Guid = null;
                        PermGroup = null;
                        Name = null;
                        Description = null;
                        AppName = null;
                    }
                }
            }
        }

        public override PermissionInfo Copy()
        {
            var _rv = base.Copy();
            // Assigned to the field, not the property, so the setter's refresh of Guid, PermGroup,
            // Name, Description and AppName does not run on the copy.
            _rv.m_Permission = m_Permission != null ? m_Permission.Copy() : null;
            return _rv;
        }
    }
}
