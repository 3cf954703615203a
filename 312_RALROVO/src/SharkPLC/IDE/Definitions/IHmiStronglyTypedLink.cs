/*
 * A link whose target type is given as a library element.
 */
using System;
using RALROVO.ApplicationModel;
using RALROVO.SharkPLC.Compiler.STLib;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    public interface IHmiStronglyTypedLink : IHmiLinkBase
    {
        LibraryElement Type { get; }
    }
}
