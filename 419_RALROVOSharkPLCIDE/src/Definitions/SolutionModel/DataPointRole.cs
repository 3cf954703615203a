using System;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    /// <summary>
    /// Whether a data point carries data or an attribute.
    /// </summary>
    public enum DataPointRole
    {
        Data,
        Attribute,
        // Simple mode's (240) output data point; a new value no data point is given
        Output
    }
}
