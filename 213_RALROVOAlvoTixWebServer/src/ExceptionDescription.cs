/*
 * Carries an error reason and text; only the two-argument constructor sets IsException to true,
 * while a default instance leaves it false.
 */
namespace RALROVO.AlvoTix.WebServer
{
	internal struct ExceptionDescription
	{
		public bool IsException;
		public string ExceptionText;
		public string ExceptionReason;

		public ExceptionDescription(string reason, string text)
		{
			IsException = true;
			ExceptionReason = reason;
			ExceptionText = text;
		}
	}
}
