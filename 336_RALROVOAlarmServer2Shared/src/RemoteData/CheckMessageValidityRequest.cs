/*
 * Carries only the message text whose validity is checked.
 */
namespace RALROVO.AlarmServer2.Shared.RemoteData
{
	public class CheckMessageValidityRequest
	{
		public string Message { get; set; }
	}
}
