/*
 * Supplies the fixed English texts used by the state mapping properties' grid attributes: one
 * shared category, plus a display name and description pair for each property. Each is a const so
 * it can appear as an attribute argument.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.LibraryModel
{
    /// <summary>
    /// The texts the state mappings' property attributes name (Category, DisplayName,
    /// Description need constants); written from those callers, no resource came for them.
    /// </summary>
    internal static class Localization
    {
        /// <summary>
        /// Every state mapping property names this one category, so a property grid shows them
        /// together under a single heading.
        /// </summary>
        public const string PropertyCategory_State_Maabing = "State Mapping";
        public const string PropertyDisplayName_StateMapping_Value = "Value";
        public const string PropertyDescription_StateMapping_Value = "The value of the variable this state stands for.";
        public const string PropertyDisplayName_StateMapping_IsDefaultState = "Default State";
        public const string PropertyDescription_StateMapping_IsDefaultState = "The state shown when no other state's value matches.";
        public const string PropertyDisplayName_StateMapping_ButtonType = "Button Type";
        /// <summary>
        /// Names the three kinds a state can show. The IconId, ImageSource and Text pairs below
        /// describe each of those kinds in turn.
        /// </summary>
        public const string PropertyDescription_StateMapping_ButtonType = "Whether the button shows a text, an icon or an image in this state.";
        public const string PropertyDisplayName_StateMapping_IconId = "Icon";
        public const string PropertyDescription_StateMapping_IconId = "The icon shown in this state.";
        public const string PropertyDisplayName_StateMapping_ImageSource = "Image";
        public const string PropertyDescription_StateMapping_ImageSource = "The image resource shown in this state.";
        public const string PropertyDisplayName_StateMapping_Text = "Text";
        public const string PropertyDescription_StateMapping_Text = "The text shown in this state.";
    }
}
