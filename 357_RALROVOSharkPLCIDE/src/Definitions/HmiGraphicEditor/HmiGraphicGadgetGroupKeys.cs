using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    /// <summary>
    /// Provides keys for gadget groups.
    /// </summary>
    public static class HmiGraphicGadgetGroupKeys
    {
        /// <summary>
        /// Evaluated on every access, so the text follows the current translation language rather
        /// than the one active at type load.
        /// </summary>
        private static string MainCategoryName { get { return GT._("Graphic Gadgets"); } }

        /// <summary>
        /// Gets the group key for the graphic-static category.
        /// </summary>
        /// <remarks>
        /// This category contains all static graphic gadgets (labels, images and picture groups).
        /// </remarks>
        public static string Static { get { return string.Format("{0}/{1}", MainCategoryName, GT._("Static")); } }

        /// <summary>
        /// Gets the group key for the gadget-indicators category.
        /// </summary>
        /// <remarks>
        /// This category contains all graphic indicator gadgets (text groups, lights, numeric displays, etc.).
        /// </remarks>
        public static string Indicators { get { return string.Format("{0}/{1}", MainCategoryName, GT._("Indicators")); } }

        /// <summary>
        /// Gets the group key for the gadget-setters category.
        /// </summary>
        /// <remarks>
        /// This category contains all graphic gadgets that allow the retrieving and modification of a value (buttons, numeric inputs, text inputs, etc.).
        /// </remarks>
        public static string Setters { get { return string.Format("{0}/{1}", MainCategoryName, GT._("Setters")); } }
    }
}
