/*
 * Shared constant holding the XML namespace used for groups.
 */
namespace RALROVO.Core.Extensibility
{
  public static class TagsConstants
  {
    public const string GroupsXmlNamespace = "http://dev.jalmedor.eu/groups";
  }
}
