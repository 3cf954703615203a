/*
 * Lets a permission item carry its external permission's kind and domain.
 */
namespace RALROVO.Core.Access.Control
{
  public interface IExternalPermissionItem
  {
    ExternalPermissionInfo ExternalPermissionInfo { get; set; }
  }
}
