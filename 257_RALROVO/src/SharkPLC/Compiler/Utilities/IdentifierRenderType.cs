// ReSharper disable InconsistentNaming


namespace RALROVO.SharkPLC.Compiler.Utilities
{
	/// <summary>
	/// Chooses the text form that WriteTo and Measure produce: plain, optionally escaped or
	/// escaped.
	/// </summary>
	public enum IdentifierRenderType
	{
		Value,
		OptEscapedValue,
		EscapedValue
	}
}
