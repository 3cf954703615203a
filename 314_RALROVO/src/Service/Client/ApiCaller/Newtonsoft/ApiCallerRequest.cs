/*
 * Holds the outgoing HTTP request message and its body length, null if unknown.
 */
using System.Net.Http;



namespace RALROVO.Service.Client.ApiCaller.Newtonsoft
{
  public class ApiCallerRequest
  {
    public HttpRequestMessage RequestMessage;
    public long?              RequestLength;
  }
}
