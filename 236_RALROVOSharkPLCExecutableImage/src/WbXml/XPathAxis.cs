/*
 * Axis codes 0 to 9, shifted left by 26 (50 - 3 * 8) into bits 26 to 29, so they can be ORed with
 * predicate and root bits without overlap; Child is zero, and Self is 9 << 26 = 0x24000000.
 */
namespace RALROVO.SharkPLC.ExecutableImage.WbXml;

public enum XPathAxis
{
	Child = 0x00 << (int)XPathShifts.Axis,
	Attribute = 0x01 << (int)XPathShifts.Axis,
	Ancestor = 0x02 << (int)XPathShifts.Axis,
	AncestorOrSelf = 0x03 << (int)XPathShifts.Axis,
	Descendant = 0x04 << (int)XPathShifts.Axis,
	DescendantOrSelf = 0x05 << (int)XPathShifts.Axis,
	FollowingSibling = 0x06 << (int)XPathShifts.Axis,
	Parent = 0x07 << (int)XPathShifts.Axis,
	PrecedingSibling = 0x08 << (int)XPathShifts.Axis,
	Self = 0x09 << (int)XPathShifts.Axis
}
