/*
 * Carries the outcome of validating a value: a success flag and an error message.
 */
namespace RALROVO.ApplicationModel.View.Dialog
{
	public class ValueValidationResult
	{
		public bool Success { get; set; }
		public string ErrorMessage { get; set; }

		public ValueValidationResult(bool success, string errorMessage)
		{
			Success = success;
			ErrorMessage = errorMessage;
		}
	}
}
