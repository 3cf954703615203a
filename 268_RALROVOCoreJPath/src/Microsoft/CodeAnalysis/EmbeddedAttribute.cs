/*
 * Declares an internal, empty attribute type in the Microsoft.CodeAnalysis namespace.
 */
namespace Microsoft.CodeAnalysis {
    internal sealed class EmbeddedAttribute : System.Attribute {
	}
}
