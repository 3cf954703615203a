using System;

namespace Microsoft.CodeAnalysis
{
	/// <summary>
	/// Specifies that the type is included only for language infrastructure,
	/// and is not intended to be directly referenced in user code.
	/// </summary>
	internal sealed class EmbeddedAttribute : Attribute
	{
	}
}
