/*
 * Lists schema permission levels with implicit values 0 through 3, from Nothing to Delete.
 */
using RALROVO.SCADA.Backend.Rights;


namespace RALROVO.SCADA.Modules.Schemas.Rights
{
    public enum SchemaPermission
    {
        Nothing,
        View,
        Edit,
        Delete
    }
}
