using System;

namespace Microsoft.CodeAnalysis
{
    /// <summary>
    /// Used internally by the compiler to mark types that have been duplicated
    /// across assemblies. For example, when embedding the
    /// Microsoft.CodeAnalysis.Debugging.SourceText into multiple assemblies, the
    /// individual assemblies will not be type-identical.
    /// </summary>
    internal sealed class EmbeddedAttribute : Attribute { }
}
