/*
 * Abstract Parameters base whose subclasses are all exported to MEF through InheritedExport; each
 * subclass must report its defining Protocol.
 */
using GT = RALROVO.Core.Gettext.GT;

using RALROVO.ApplicationModel.Infrastructure.Document;
using System.ComponentModel.Composition;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    [InheritedExport]
    public abstract class DataPointParameters : Parameters
    {
        public abstract Protocol DefiningProtocol { get; }
    }
}
