/*
 * Pairs a call result with the count of response bytes read, null if not counted.
 */
namespace RALROVO.Service.Client.ApiCaller.Newtonsoft
{
  public class ApiCallerResponse<T>
  {
    public T Result;
    public long? ResponseLength;
  }
}
