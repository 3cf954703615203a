/*
 * A link whose target type is given only as an identifier.
 */
using System;
using RALROVO.SharkPLC.Compiler.Utilities;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    public interface IHmiWeaklyTypedLink : IHmiLinkBase
    {
        IIdentifier Type { get; }
    }
}
