namespace RALROVO.EvaluationEngine.FBD
{
	/// <summary>
	/// Kind of a message produced during compilation.
	/// </summary>
	public enum CompilerMessageType
	{
		/// <summary>
		/// Plain output that is neither an error, a warning nor a hint.
		/// </summary>
		Text,
		Error,
		Warning,
		Hint,
		// the IDE's (205) name for plain output
		Info = Text
	}
}
