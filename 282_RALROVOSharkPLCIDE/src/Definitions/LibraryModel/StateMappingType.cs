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
        TextMapping = 2
    }
}
