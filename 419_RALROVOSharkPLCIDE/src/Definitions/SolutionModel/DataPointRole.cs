using System;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    /// <summary>
    /// Whether a data point carries data or an attribute.
    /// </summary>
    public enum DataPointRole
    {
        Data,
        Attribute
    }
}
