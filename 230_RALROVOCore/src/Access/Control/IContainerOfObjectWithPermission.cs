/*
 * Exposes the object holding permissions on behalf of its container.
 */
namespace RALROVO.Core.Access.Control
{
  public interface IContainerOfObjectWithPermission
  {
    object ObjectWithPermission { get; }
  }
}
