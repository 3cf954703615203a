/*
 * Byte-coded identifiers for six numeric comparisons, from NotEqual as zero to LowerOrEqual.
 */
namespace RALROVO.Core.JPath.Expressions {
	public enum NumberCompareFunction : byte {
		NotEqual       = 0x00,
		Equal          = 0x01,
		Greater        = 0x02,
		Lower          = 0x03,
		GreaterOrEqual = 0x04,
		LowerOrEqual   = 0x05
	}
}
