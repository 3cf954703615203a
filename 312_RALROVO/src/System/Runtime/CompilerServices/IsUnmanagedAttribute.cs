/*
 * Marker attribute type the C# compiler uses for unmanaged generic constraints.
 */
using System;

namespace System.Runtime.CompilerServices
{
    internal sealed class IsUnmanagedAttribute : Attribute { }
}
