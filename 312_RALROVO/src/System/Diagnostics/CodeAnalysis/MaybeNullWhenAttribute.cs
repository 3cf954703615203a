namespace System.Diagnostics.CodeAnalysis
{
    /// <summary>
    /// Internal copy of the compiler's nullable-analysis marker (net48 has none; the one a
    /// referenced assembly carries is internal to it), as IsUnmanagedAttribute beside it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    internal sealed class MaybeNullWhenAttribute : Attribute
    {
        public MaybeNullWhenAttribute(bool returnValue) => ReturnValue = returnValue;

        public bool ReturnValue { get; }
    }
}
