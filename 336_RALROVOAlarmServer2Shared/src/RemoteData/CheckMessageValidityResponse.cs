/*
 * Validity verdict, with error text alongside the result flag.
 */
namespace RALROVO.AlarmServer2.Shared.RemoteData
{
	public class CheckMessageValidityResponse
	{
		public bool Result { get; set; }
		public string ErrorMessage { get; set; }
	}
}
