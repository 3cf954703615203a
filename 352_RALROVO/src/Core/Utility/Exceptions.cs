using System;

namespace RALROVO.Core.Utility
{
    /// <summary>
    /// (written from its callers in 282, 262, 312, 357, 424): the exception a switch over an
    /// enum throws for a value it has no case for (the caller throws what this gives).
    /// </summary>
    public static class Exceptions
    {
        public static Exception UnhandledEnumValue(string name, object value, string message = null)
        {
            return new ArgumentOutOfRangeException(name, value, message ?? $"Unhandled enum value '{value}' of {name}");
        }
    }
}
