/*
 * The same XML namespace constant for global requests and responses, under Core2.
 */
namespace RALROVO.Core2.Rest.RemoteData
{
  public static class Contants
  {
    public const string GlobalRequestResponseXmlNamespace = "http://dev.vendor.example/core/globalRequestResponse";
  }
}
