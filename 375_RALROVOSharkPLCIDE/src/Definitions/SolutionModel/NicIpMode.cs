using System.ComponentModel.Composition;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;


namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    /// <summary>
    /// IP addressing mode of a network interface.
    /// </summary>
    public enum NicIpMode
    {
        /// <summary>
        /// The explicit values may be persisted or sent to the controller, so keep them fixed.
        /// </summary>
        None = 0,
        Static = 1,
        Dhcp = 2,
        /// <summary>The interface takes the address the device itself has (164's second MK port); a new value</summary>
        FromDevice = 3
    }
}
