/*
 * Holds shared identifier instances for a fixed set of lowercase names, each built once by
 * CanonicalIdentifier.Create during static initialization of the class.
 */
using RALROVO.SharkPLC.Compiler.Utilities;

namespace RALROVO.SharkPLC.ImageParser.Utilities;

public static class BaseStIdentifiers
{
    /// <summary>
    /// Readonly fields cannot be reassigned after type initialization, so every reader gets the
    /// same instance.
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
