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

        // issue 32: the names the graphic editor (357) gives these kinds. A mapping of one value (a bool's, a
        // number's, a discrete or set value) is a value mapping; one of a bit mask (the low 8 or 32 bits, an AND and
        // a don't-care mask, a set mask) a mask mapping. A range of values is a kind of its own (the alarm states
        // dialog offers it beside the value mapping; no evaluator reads it)
        Bool = Value,
        Numeric = Value,
        Discrete = Value,
        Specific = Value,
        IsEquals = Value,
        Variable = Value,
        ValueBased = Value,
        SetValue = Value,
        BitsLow8 = Mask,
        Bits32 = Mask,
        BitmaskAndNop = Mask,
        MaskBased = Mask,
        SetMask = Mask,
        Range = 3
    }
}
