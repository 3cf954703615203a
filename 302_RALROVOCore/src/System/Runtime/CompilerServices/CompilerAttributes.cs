using System;

namespace System.Runtime.CompilerServices
{
	/// <summary>
	/// Reserved for use by a compiler for tracking metadata.
	/// This attribute should not be used by developers in source code.
	/// </summary>
	internal sealed class IsReadOnlyAttribute : Attribute
	{
	}

	/// <summary>
	/// Reserved for use by a compiler for tracking metadata.
	/// This attribute should not be used by developers in source code.
	/// </summary>
	internal sealed class IsUnmanagedAttribute : Attribute
	{
	}

	/// <summary>
	/// Reserved for use by a compiler for tracking metadata.
	/// This attribute should not be used by developers in source code.
	/// </summary>
	internal sealed class IsByRefLikeAttribute : Attribute
	{
	}
}
