namespace RALROVO.SharkPLC.ExecutableImage.WbXml;

/// <summary>
/// Enumeration containing special cases of Any ("*") token
/// </summary>
public enum XPathSpecial
{
	/// <summary>
	/// Any and Root share the value -1, so casting back always yields the first name and a switch
	/// cannot tell the two apart.
	/// </summary>
	Any = -1,
	Root = -1
}
