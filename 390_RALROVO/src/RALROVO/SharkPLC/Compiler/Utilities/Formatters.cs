/*
 * Exposes one shared instance of each custom formatter under two static fields, typed as
 * ICustomFormatter and as IFormatProvider, so callers can call Format directly or pass the same
 * object to string.Format.
 */
using System;

namespace RALROVO.SharkPLC.Compiler.Utilities
{
    public static class Formatters
    {
        private static readonly TypeStructuralFormatter m_StructuralFormatter = new TypeStructuralFormatter();
        public static readonly ICustomFormatter StructuralFormatter = m_StructuralFormatter;
        public static readonly IFormatProvider StructuralFormat = m_StructuralFormatter;

        private static readonly StringTemplateFormatter m_StringTemplateFormatter = new StringTemplateFormatter();
        public static readonly ICustomFormatter StringTemplateFormatter = m_StringTemplateFormatter;
        public static readonly IFormatProvider StringTemplateFormat = m_StringTemplateFormatter;

    }
}
