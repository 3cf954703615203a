/*
 * Predicate codes shifted left by 20 into bits 20 to 24, since the largest, 0x1f, needs five bits.
 * Codes 0x03 to 0x0b and 0x13 to 0x1b are unused. Each A variant differs from its F counterpart
 * only in bit 4 (0x10), e.g. F1A 0x1c = F1 0x0c | 0x10.
 */
namespace RALROVO.SharkPLC.ExecutableImage.WbXml;

public enum XPathPredicate
{
	None = 0x00 << (int)XPathShifts.Predicate,
	First = 0x01 << (int)XPathShifts.Predicate,
	Last = 0x02 << (int)XPathShifts.Predicate,
	F1 = 0x0c << (int)XPathShifts.Predicate,
	F2 = 0x0d << (int)XPathShifts.Predicate,
	F3 = 0x0e << (int)XPathShifts.Predicate,
	F4 = 0x0f << (int)XPathShifts.Predicate,
	EqualInt = 0x10 << (int)XPathShifts.Predicate,
	EqualFloat = 0x11 << (int)XPathShifts.Predicate,
	UserTag = 0x12 << (int)XPathShifts.Predicate,
	F1A = 0x1c << (int)XPathShifts.Predicate,
	F2A = 0x1d << (int)XPathShifts.Predicate,
	F3A = 0x1e << (int)XPathShifts.Predicate,
	F4A = 0x1f << (int)XPathShifts.Predicate
}
