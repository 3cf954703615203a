/*
 * Extends the page view for graphic pages with observable lists of gadgets and background
 * elements, selection queries, page and header size, scroll and zoom state, the canvas, and
 * operations for selection and export.
 */
using System.Collections.Generic;
using RALROVO.Core.Collections;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Controls;

namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
    public interface IGraphicEditorGraphicPageView : IGraphicEditorPageView
    {
        IObservableList<IGraphicGadgetView> Gadgets { get; }
        IObservableList<IGraphicGadgetView> BackgroundElements { get; }

        IEnumerable<IGraphicGadgetView> SelectedGadgets { get; }
        IEnumerable<IGraphicGadgetView> AllGadgets { get; }

        /// <summary>
        /// Width and Height here hide the same-named IHmiPageView members; a single public property
        /// in an implementing class satisfies both.
        /// </summary>
        int Width { get; }
        int Height { get; }
        int HeaderHeight { get; }

        double VerticalOffset { get; set; }
        double ViewportWidth { get; set; }
        double HorizontalOffset { get; set; }

        double Zoom { get; }

        HmiEditorCanvas? Canvas { get; set; }

        void SelectAllGadgets(bool select);
        void RemoveExtraGadgetsFromSelection();
        Page CreateExportPage();

        /// <summary>Adds the selected gadgets to the template's gadget styles (the add-to-styles dialog).</summary>
        void AddToStylesFromSelection();
    }
}
