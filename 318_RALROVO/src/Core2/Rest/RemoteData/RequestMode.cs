/*
 * The ways a request can be handled: process, validate or document.
 */
namespace RALROVO.Core2.Rest.RemoteData
{
  public enum RequestMode
  {
    Process,
    Validate,
    Documentation
  }
}
