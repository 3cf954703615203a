/*
 * Bit positions predicate 20, axis 26 and root 30, so the packed fields never overlap.
 */
namespace RALROVO.SharkPLC.ExecutableImage.WbXml;

internal enum XPathShifts
{
	Predicate = 20,
	Axis = 50 - 3 * 8,
	Root = 62 - 4 * 8
}
