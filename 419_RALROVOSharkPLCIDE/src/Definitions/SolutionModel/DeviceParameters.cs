/*
 * Abstract base for protocol-specific device parameter sets; InheritedExport makes every subclass
 * a MEF export.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using System.ComponentModel.Composition;


namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    [InheritedExport]
    public abstract class DeviceParameters : Parameters
    {
        public abstract Protocol DefiningProtocol { get; }
    }
}
