/*
 * A link that names its program target with an identifier and a module name. It adds just these
 * two members to the shared link contract.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    public interface IHmiProgramLink : IHmiLinkBase
    {
        IIdentifier NameIdentifier { get; }

        string ModuleName { get; }
    }
}
