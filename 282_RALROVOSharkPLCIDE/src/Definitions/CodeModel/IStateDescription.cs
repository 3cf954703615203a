using System.ComponentModel;

namespace RALROVO.SharkPLC.IDE.Definitions.CodeModel
{
    /// <summary>
    /// Describes the result of state calculation and it's basic properties
    /// </summary>
    public interface IStateDescription
    {
        /// <summary>
        /// The result value of the state calculation
        /// </summary>
        object Value { get; }

        /// <summary>
        /// Explanatory text describing the state
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Color value of the result
        /// </summary>
        string Color { get; }
    }
}
