namespace RALROVO.SharkPLC.ExecutableImage.WbXml;

/// <summary>
/// Enumeration describing compressed XPath root node
/// </summary>
public enum XPathRoot
{
	/// <summary>
	/// Root is 1 &lt;&lt; 30, the highest bit that stays positive in an int. Current is zero, so a
	/// value without the root bit means the current node.
	/// </summary>
	Current = 0x00 << (int)XPathShifts.Root,
	Root = 0x01 << (int)XPathShifts.Root
}
