/*
 * Defines two empty internal sealed attributes, one in a System namespace and one in a
 * Microsoft.CodeAnalysis namespace.
 */
namespace System.Runtime.CompilerServices
{
    internal sealed class IsReadOnlyAttribute : Attribute { }
}

namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : System.Attribute { }
}
