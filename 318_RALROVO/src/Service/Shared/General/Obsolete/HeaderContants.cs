/*
 * HTTP header names for the authentication token and project id.
 */
namespace RALROVO.Service.Shared.General.Obsolete
{
  public static class HeaderContants
  {
    public const string AuthToken = "Ralrovo-AuthToken";
    public const string ProjectId = "Ralrovo-ProjectId";
  }
}
