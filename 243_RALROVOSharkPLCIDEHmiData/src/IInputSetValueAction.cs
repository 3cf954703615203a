using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// ISharkHmi CoF for DATA_INPUT sub elements that display a title in the input field.
    /// </summary>
    public interface IInputSetValueAction : ISetValueAction
    {
        /// <summary>
        /// Gets or sets the title of this object displayed in an input field component. Used for labelling.
        /// </summary>
        string Title { get; set; }
    }
}
