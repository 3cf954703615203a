/*
 * Declares an internal, memberless IsByRefLikeAttribute inside the System.Runtime.CompilerServices
 * namespace.
 */
namespace System.Runtime.CompilerServices {
    internal sealed class IsByRefLikeAttribute : Attribute {

	}
}
