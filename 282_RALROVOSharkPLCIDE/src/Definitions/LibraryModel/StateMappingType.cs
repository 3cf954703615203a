namespace RALROVO.SharkPLC.IDE.Definitions.LibraryModel
{
    /// <summary>
    /// Determines type of IStateMapping
    /// </summary>
    public enum StateMappingType
    {
        /// <summary>
        /// Maps specific value
        /// </summary>
        Value = 0,
        /// <summary>
        /// Maps specific or unspecific mask
        /// </summary>
        Mask = 1,
        /// <summary>
        /// Maps text (internally it's just Value mapping, that converts value to string)
        /// </summary>
        TextMapping = 2,

        // A range of values, a kind of its own that the graphic editor's alarm states dialog (357) offers
        // beside the value mapping; no evaluator reads it
        Range = 3
    }
}
