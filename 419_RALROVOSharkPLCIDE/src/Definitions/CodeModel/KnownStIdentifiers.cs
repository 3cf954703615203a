using System.Linq;

using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.Compiler.Ast;
using RALROVO.SharkPLC.Compiler.Utilities;

namespace RALROVO.SharkPLC.IDE.Definitions.CodeModel
{
  /// <summary>
  /// Access to some commonly used identifiers - like IEC keywords.
  /// </summary>
  public static class KnownStIdentifiers
  {
    /// <summary>
    /// Returns identifier for 'base' keyword (used in function block).
    /// </summary>
    public static readonly IIdentifier Base =
      CasePreservingIdentifier.Create("base");

    /// <summary>
    /// Returns identifier for 'unknown reference' keyword (used only for not understood reference).
    /// </summary>
    public static readonly IIdentifier UnknownReference =
      CanonicalIdentifier.Create("unknown reference");

    /// <summary>
    ///  Returns identifier for "TRANSFORM" key word (this can be used in variable declarations).
    ///  It is used only internally in IDE.
    /// </summary>
    public static readonly IIdentifier TRANSFORM =
      CasePreservingIdentifier.Create("transform");

    /// <summary>
    /// Case-preserving identifier for the namespace that the picker tree matches case-insensitively
    /// as "hw_hidden" and hides.
    /// </summary>
    public static readonly IIdentifier HW_HIDDEN = CasePreservingIdentifier.Create("HW_hidden");

    /// <summary>
    /// Returns a 'FORWARD' key word.
    /// Forward direction means from field value to internal value.
    /// </summary>
    public static readonly IIdentifier FORWARD = CanonicalIdentifier.Create(
      "forward"
    );

    /// <summary>
    /// Returns a 'REVERSE' key word.
    /// Reverse direction means from internal value to field value.
    /// </summary>
    public static readonly IIdentifier REVERSE = CanonicalIdentifier.Create(
      "reverse"
    );

    /// <summary>
    /// Returns identifier for "ITRANSFORMATION" key word (this can be used in iec program declarations).
    /// </summary>
    public static readonly IIdentifier ITRANSFORMATION =
      CanonicalIdentifier.Create(
        "itransformation"
      );
  }
}
