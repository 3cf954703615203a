// issue 31: the type-name helper the state mappings fix (ScadaStateMappingsDefinitionFix) compares saved type names
// with, written from that caller.
using System.Text.RegularExpressions;

namespace RALROVO.SharkPLC.IDE.Infrastructure
{
    internal static class TypeNameRegularExpressions
    {
        private static readonly Regex m_OptionalParameters = new Regex(@",\s*(Version|Culture|PublicKeyToken)=[^,\]]*", RegexOptions.Compiled);

        /// <summary>
        /// A type name without the assembly version, culture and key its generic arguments carry, e.g.
        /// "A`1[[B, Asm, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null]]" gives "A`1[[B, Asm]]".
        /// </summary>
        public static string RemoveTypeNameOptionalParameters(string typeName)
        {
            return typeName == null ? null : m_OptionalParameters.Replace(typeName, string.Empty);
        }
    }
}
