/*
 * Holds the XML namespace shared by global request and response contracts.
 */
namespace RALROVO.Core.Rest.RemoteData
{
  public static class Contants
  {
    public const string GlobalRequestResponseXmlNamespace = "http://dev.vendor.example/core/globalRequestResponse";
  }
}
