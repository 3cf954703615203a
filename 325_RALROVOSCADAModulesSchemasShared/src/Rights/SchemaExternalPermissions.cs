/*
 * Maps external permission names onto schema permissions. The mapping is built once, on first
 * access to SchemaMapping, under a static lock, so concurrent first callers all get the same
 * instance.
 */
using RALROVO.Core.Access.Authentication;
using RALROVO.SCADA.Shared.Authorization;

namespace RALROVO.SCADA.Modules.Schemas.Shared.Rights
{
    public class SchemaExternalPermissions
    {
        private static object m_Lock = new object ();
        private static ExternalPermissionsMapping<SchemaPermission, SchemaPermissionItem> m_SchemaMapping;
        public static ExternalPermissionsMapping<SchemaPermission, SchemaPermissionItem> SchemaMapping
        {
            get
            {
                lock (m_Lock)
                {
                    if (m_SchemaMapping == null)
                    {
                        // The factory lambda turns a matched permission and its allow flag into a
                        // SchemaPermissionItem.
                        m_SchemaMapping = new ExternalPermissionsMapping<SchemaPermission, SchemaPermissionItem> ((perm, allow) => { return new SchemaPermissionItem (perm, allow); });
                        // The "my" and "others" variant of each action map to the same
                        // SchemaPermission, so six external names cover View, Edit and Delete.
                        // Keys are the enum values' ToString names.
                        m_SchemaMapping.Add (ScadaExternaPermissions.VIEW_SCHEMA_MY.ToString (), SchemaPermission.View);
                        m_SchemaMapping.Add (ScadaExternaPermissions.VIEW_SCHEMA_OTHERS.ToString (), SchemaPermission.View);
                        m_SchemaMapping.Add (ScadaExternaPermissions.EDIT_SCHEMA_MY.ToString (), SchemaPermission.Edit);
                        m_SchemaMapping.Add (ScadaExternaPermissions.EDIT_SCHEMA_OTHERS.ToString (), SchemaPermission.Edit);
                        m_SchemaMapping.Add (ScadaExternaPermissions.DELETE_SCHEMA_MY.ToString (), SchemaPermission.Delete);
                        m_SchemaMapping.Add (ScadaExternaPermissions.DELETE_SCHEMA_OTHERS.ToString (), SchemaPermission.Delete);
                    }
                    return m_SchemaMapping;
                }
            }
        }
    }
}
