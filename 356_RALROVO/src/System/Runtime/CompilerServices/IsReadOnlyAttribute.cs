/*
 * Declares an empty internal marker attribute, suppressing naming-style warning IDE1006 around it.
 */
#pragma warning disable IDE1006

namespace System.Runtime.CompilerServices
{
	internal sealed class IsReadOnlyAttribute : Attribute { }
}
#pragma warning restore IDE1006
