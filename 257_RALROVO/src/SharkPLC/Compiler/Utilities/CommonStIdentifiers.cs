/*
 * Shared canonical identifiers for the standard names used when resolving implicit expressions.
 */
namespace RALROVO.SharkPLC.Compiler.Utilities
{
    // ReSharper disable InconsistentNaming
    /// <summary>
    /// Common identifiers for IL1 fb,const,... IL1 implict expression resolving
    /// </summary>
    public static class CommonStIdentifiers
    {
        /// <summary>
        /// Each field is the cached instance for its name, so any identifier spelled the same in
        /// any case compares equal to it.
        /// </summary>
        public static readonly IIdentifier IN = CanonicalIdentifier.Create("in");
        public static readonly IIdentifier OUT = CanonicalIdentifier.Create("out");
        public static readonly IIdentifier EN = CanonicalIdentifier.Create("en");
        public static readonly IIdentifier ENO = CanonicalIdentifier.Create("eno");
        public static readonly IIdentifier INIT = CanonicalIdentifier.Create("init");
        public static readonly IIdentifier FINISH = CanonicalIdentifier.Create("finish");
        public static readonly IIdentifier THIS = CanonicalIdentifier.Create("this");
        public static readonly IIdentifier SUPER = CanonicalIdentifier.Create("super");
    }
}
