using System.Text.RegularExpressions;

namespace RALROVO.Core.Text.RegularExpressions
{
    /// <summary>
    /// (written from the solution fixes of 156 and 357 that compare stored type names): type-name helpers.
    /// </summary>
    public static class TypeNameRegularExpressions
    {
        private static readonly Regex OptionalParameters = new Regex(@",\s*(Version|Culture|PublicKeyToken)=[^,\]]*", RegexOptions.Compiled);

        /// <summary>
        /// The type name without its assemblies' optional parameters (version, culture, public key token), e.g. a
        /// generic's "[[T, Asm, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null]]" becomes "[[T, Asm]]".
        /// </summary>
        public static string RemoveTypeNameOptionalParameters(string typeName) =>
            typeName == null ? null : OptionalParameters.Replace(typeName, string.Empty);
    }
}
