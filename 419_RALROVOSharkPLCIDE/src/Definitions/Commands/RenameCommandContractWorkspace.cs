using System.ComponentModel.Composition;

using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.Compiler.Utilities;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
  /// <summary>
  /// Mutable holder for the values of a rename command while it is being checked and applied.
  /// </summary>
  public class RenameCommandContractWorkspace
  {
    /// <summary>
    /// See <see cref="RenameCommandContract.OldName"/>
    /// </summary>
    public IIdentifier OldName { get; set; }

    /// <summary>
    /// See <see cref="RenameCommandContract.IsRenameValid"/>
    /// </summary>
    public bool IsRenameValid { get; set; }

    /// <summary>
    /// See <see cref="RenameCommandContract.NewNameProperty"/>
    /// </summary>
    public IIdentifier Argument { get; set; }
  }
}
