/*
 * Builds the placeholder view for a gadget in the error state. A full-size rectangle in the border
 * color is drawn with a smaller rectangle in the background color centered over it, so the content
 * area sits inside a visible frame. The base is given no parent and no commissioning context, and
 * no live value is read.
 */
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.LiveGadgets;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.LiveGadgets
{
    public sealed class GadgetErrorView : LiveGadgetBaseView
    {
        #region Constructor(s)

        /// <summary>
        /// The view tree is built during construction, so View is already set when the constructor
        /// returns.
        /// </summary>
        public GadgetErrorView(GadgetBase definition)
            : base(definition, parent: null, context: null)
        {
            InitializeView();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Every instance reports true.
        /// </summary>
        public bool HasError => true;

        #endregion

        #region Private Methods

        protected override void InitializeView()
        {
            LayoutPanelView canvas = new LayoutPanelView
            {
                Width = Width,
                Height = Height,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch
            };

            RectangleView border = new RectangleView
            {
                Fill = GetBrush(BorderColor),
                Width = Width,
                Height = Height,
                CornerRadius = CappedCornerRadius
            };

            RectangleView content = new RectangleView
            {
                Fill = GetBrush(Background),
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                Width = ContentWidth,
                Height = ContentHeight,
                CornerRadius = ContentCappedCornerRadius
            };

            // The border goes in first and the content rectangle second, so the content is the
            // later child and sits inside the frame.
            canvas.AddChildren(border, content);

            View = canvas;
        }

        #endregion
    }
}
