/*
 * Separates domain-scoped external permissions from system-wide ones for lookups.
 */
namespace RALROVO.Core.Access.Authentication
{
  public enum ExternalPermissionType
  {
    Domain,
    System
  }
}
