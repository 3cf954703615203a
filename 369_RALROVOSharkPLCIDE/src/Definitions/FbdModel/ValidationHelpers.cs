namespace RALROVO.SharkPLC.IDE.Definitions.FbdModel
{
	/// <summary>
	/// The check an FBD port's expression text passes before an ExpressionReference is made of it
	/// (written from its callers in 369, which remake a port's expression reference for another module).
	/// </summary>
	public static class ValidationHelpers
	{
		/// <summary>An expression port names something: its text is not empty.</summary>
		public static bool ExpressionValidation(string expression)
		{
			return !string.IsNullOrWhiteSpace(expression);
		}
	}
}
