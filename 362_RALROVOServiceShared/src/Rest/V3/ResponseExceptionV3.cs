/*
 * Client-side exception for V3 responses. Every constructor forwards to ApiExceptionV3, and the
 * last one turns a set of validation problems into an input error.
 */
using System;

namespace RALROVO.Service.Shared.Rest.V3
{
	/// <summary>
	/// This exception is throwed from client when response contains unexpected error.
	/// </summary>
	public class ResponseExceptionV3 : ApiExceptionV3
	{
		public ResponseExceptionV3(int errorCode, string errorCodeText, Exception innerException, string messageFormat, params object[] args)
			: base(errorCode, errorCodeText, innerException, messageFormat, args)
		{
		}

		public ResponseExceptionV3(string messageFormat, params object[] args)
			: base(messageFormat, args)
		{
		}

		public ResponseExceptionV3(Exception innerException, string messageFormat, params object[] args)
			: base(innerException, messageFormat, args)
		{
		}

		public ResponseExceptionV3(int errorCode, string errorCodeText, string messageFormat, params object[] args)
			: base(errorCode, errorCodeText, messageFormat, args)
		{
		}

		/// <summary>
		/// Sets the code to InputError, its text to the enum name, and the message to the fixed
		/// "Invalid input.", then keeps the problems on the inherited Problems property.
		/// </summary>
		public ResponseExceptionV3(RalrovoValidationProblems problems)
			: base((int)V3BaseResultCode.InputError, V3BaseResultCode.InputError.ToString(), "Invalid input.")
		{
			Problems = problems;
		}
	}
}
