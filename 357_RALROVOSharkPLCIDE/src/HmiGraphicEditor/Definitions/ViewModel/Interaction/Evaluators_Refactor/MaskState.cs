/*
 * Holds one state as an immutable triple: the expected bit value, a mask that selects the relevant
 * bits, and the state id.
 */
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.ImageParser.TypeModel;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Evaluators_Refactor
{
    public readonly struct MaskState
    {
        /// <summary>
        /// Represents "9" in "0010 - 1001"
        /// </summary>
        public readonly ulong Value;

        /// <summary>
        /// provides a bit mask so that "9" in "0010 - 1001" can be extracted from a value.
        /// </summary>
        public readonly ulong Mask;

        public readonly string StateId;

        public MaskState(ulong value, ulong mask, string id)
        {
            Value = value;
            Mask = mask;
            StateId = id;
        }

        /// <summary>
        /// Both mapping constructors take the value from AndMask and invert NopMask to form the
        /// mask; for example, NopMask 0xF0 gives Mask 0xFFFFFFFFFFFFFF0F, so every bit set in
        /// NopMask is cleared.
        /// </summary>
        public MaskState(HmiGraphicStateMapping mapping, INumericType type)
            : this(mapping.AndMask, ~mapping.NopMask, StateMappingHelper.GetStateId(mapping, type))
        { }

        /// <summary>
        /// Same as the previous overload, but the caller supplies the id instead of
        /// StateMappingHelper deriving it.
        /// </summary>
        public MaskState(HmiGraphicStateMapping mapping, string id)
            : this(mapping.AndMask, ~mapping.NopMask, id)
        { }
    }
}
