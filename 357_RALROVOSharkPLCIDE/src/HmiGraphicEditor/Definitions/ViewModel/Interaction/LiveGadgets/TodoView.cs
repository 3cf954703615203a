using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;
using MsColor = System.Windows.Media.Colors;
using MsDataGrid = System.Windows.Controls.DataGrid;
using MsFontWeights = System.Windows.FontWeights;
using MsFontStyles = System.Windows.FontStyles;
using MsHorizontalAlignment = System.Windows.HorizontalAlignment;
using MsSolidColorBrush = System.Windows.Media.SolidColorBrush;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.LiveGadgets
{
    /// <summary>
    /// Represents a view indicating that the view needs to be implemented.
    /// </summary>
    public sealed class TodoView : LiveGadgetBaseView
    {
        #region construction

        /// <summary>
        /// Only the definition is passed to the base, with no parent or context, and the view is
        /// built at once.
        /// </summary>
        public TodoView(GadgetBase definition)
            : base(definition)
        {
            InitializeView();
        }

        #endregion

        /// <summary>
        /// Fixed colours replace the gadget's border, background and foreground colours, while font
        /// size, font family, alignment and corner radius still come from the gadget's properties,
        /// so the placeholder keeps the gadget's layout.
        /// </summary>
        protected override void InitializeView()
        {
            // pink rectangle
            var rect = new RectangleView(new Rectangle())
                       {
                               Fill = new MsSolidColorBrush(MsColor.Pink), 
                               Width = Width, 
                               Height = Height,
                               CornerRadius = CappedCornerRadius
                       };

            // "TODO" content text
            var text = new TextBlockView(new TextBlock())
                       {
                               FontSize = FontSize, 
                               FontFamily = HmiGraphicTemplateManager.Current.GetFontFamily(FontFamily), 
                               FontWeight = MsFontWeights.Bold, 
                               FontStyle = MsFontStyles.Normal, 
                               Color = new MsSolidColorBrush(MsColor.Black), 
                               HorizontalAlignment = HorizontalAlignment, 
                               VerticalAlignment = VerticalAlignment,
                               Text = @"TODO: " + Definition.GadgetDefinition.Name
                       };

            // master canvas
            var container = new LayoutPanelView(new LayoutPanel())
                            {
                                    Width = Width, 
                                    Height = Height, 
                                    HorizontalAlignment = MsHorizontalAlignment.Stretch, 
                                    Top = Top, 
                                    Left = Left,
                                    GadgetName = @"TODO"
                            };

            // The rectangle is added before the text, so the text follows the background in the
            // panel's child order.
            container.AddChildren(rect, text);

            View = container;
        }
    }
}
