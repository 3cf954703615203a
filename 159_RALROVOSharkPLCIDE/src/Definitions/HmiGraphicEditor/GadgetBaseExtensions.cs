using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    /// <summary>
    /// Extension for the gadget base class.
    /// </summary>
    public static class GadgetBaseExtensions
    {
        /// <summary>
        /// Gets the grid size.
        /// </summary>
        /// <param name="gadget">The gadget.</param>
        /// <returns>Grid size.</returns>
        public static int GetGridSize(this GadgetBase gadget)
        {
            // Any failure here, including a gadget without a parent page, is caught and falls back
            // to a grid of 15.
            try
            {
                return GraphicEditorPageProperties.GridSizeProperty.Get(gadget?.ParentPage);
            }
            catch
            {
                return 15;
            }
        }
    }
}
