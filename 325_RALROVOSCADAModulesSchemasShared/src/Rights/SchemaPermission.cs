/*
 * Schema permission levels; Nothing is 0, the enum's default value.
 */
namespace RALROVO.SCADA.Modules.Schemas.Shared.Rights
{
  public enum SchemaPermission
  {
    Nothing = 0,
    View,
    Edit,
    Delete
  }
}
