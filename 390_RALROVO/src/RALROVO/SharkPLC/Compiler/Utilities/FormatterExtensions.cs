using System;

namespace RALROVO.SharkPLC.Compiler.Utilities
{
    /// <summary>
    /// The two-argument Format the callers use on the shared formatters (Formatters.*): formats
    /// with no outer provider. Written from its callers: it never came.
    /// </summary>
    public static class FormatterExtensions
    {
        public static string Format(this ICustomFormatter formatter, string format, object arg)
        {
            return formatter.Format(format, arg, null);
        }
    }
}
