/*
 * Byte-backed string comparison kinds: NotEqual is 0, Equal is 1.
 */
namespace RALROVO.Core.JPath.Expressions {
	public enum StringCompareFunction : byte {
		NotEqual, Equal
	}
}
