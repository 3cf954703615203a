using System;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    /// <summary>
    /// Whether a device carries data or an attribute.
    /// </summary>
    public enum DeviceRole
    {
        Data,
        Attribute,
        ServerChannel
    }
}
