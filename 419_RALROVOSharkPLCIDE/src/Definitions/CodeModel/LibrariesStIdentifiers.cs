/*
 * Defines shared identifiers for library namespaces and version segments, so other code can
 * compare against the same instances instead of building them again.
 */
using System.Collections.Generic;
using RALROVO.SharkPLC.Compiler.Utilities;

namespace RALROVO.SharkPLC.IDE.Definitions.CodeModel
{
  public class LibrariesStIdentifiers
  {
    public static readonly IIdentifier Lib = CanonicalIdentifier.Create("lib");
    /// <summary>
    /// Each compound identifier is built from the shared Lib instance plus one more segment, giving
    /// two-part names whose first part is Lib.
    /// </summary>
    public static readonly IIdentifier LibCore = CanonicalCompoundIdentifier.Create(
      new List<IIdentifier> { Lib, CanonicalIdentifier.Create("core") }
    );
    public static readonly IIdentifier LibHvac = CanonicalCompoundIdentifier.Create(
      new List<IIdentifier> { Lib, CanonicalIdentifier.Create("hvac") }
    );
    public static readonly IIdentifier LibIec = CanonicalCompoundIdentifier.Create(
      new List<IIdentifier> { Lib, CanonicalIdentifier.Create("iec") }
    );

    public static readonly IIdentifier V1_0 = CanonicalIdentifier.Create("v1_0");
    public static readonly IIdentifier V1_1 = CanonicalIdentifier.Create("v1_1");
  }
}
