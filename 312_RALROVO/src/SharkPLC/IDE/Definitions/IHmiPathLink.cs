/*
 * A link that identifies its target by one full path identifier.
 */
using RALROVO.SharkPLC.Compiler.Utilities;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    public interface IHmiPathLink : IHmiLinkBase
    {
        IIdentifier FullPath { get; }
    }
}
