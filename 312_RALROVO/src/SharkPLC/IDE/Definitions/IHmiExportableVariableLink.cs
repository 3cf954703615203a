/*
 * A link that identifies an exported variable by its variable identifier, its field path and its
 * module name.
 */
using RALROVO.SharkPLC.Compiler.Utilities;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    public interface IHmiExportableVariableLink : IHmiLinkBase
    {
        IIdentifier SharkVarId { get; }

        IIdentifier FieldPath { get; }

        string ModuleName { get; }
    }
}
