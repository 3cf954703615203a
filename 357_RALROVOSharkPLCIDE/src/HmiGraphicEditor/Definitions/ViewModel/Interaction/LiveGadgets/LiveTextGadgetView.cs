/*
 * Builds a static label view for a gadget: a panel at the gadget's position holding an outer
 * rectangle in the border colour, a centred inner rectangle in the background colour sized to the
 * content area, and a text block showing the gadget's text with its font settings.
 */
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using VerticalAlignment = System.Windows.VerticalAlignment;
using System.Windows;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.LiveGadgets
{
    public sealed class LiveTextGadgetView : LiveGadgetBaseView
    {
        #region public interface

        /// <summary>
        /// InitializeView runs after the base constructor, so all the properties it reads are
        /// already available.
        /// </summary>
        public LiveTextGadgetView(GadgetBase definition, object parent = null)
            : base(definition, parent)
        {
            InitializeView();
        }

        #endregion

        /// <summary>
        /// Read from the definition on every access; when it is null, InitializeView shows a
        /// translated "no text" placeholder instead.
        /// </summary>
        public string Text => GadgetProperties.TextProperty.Get(Definition);

        protected override void InitializeView()
        {
            // The panel carries the gadget's position and tooltip, and the rectangles and text are
            // placed inside it.
            var ret = new LayoutPanelView(new LayoutPanel())
                      {
                              Width = Width, 
                              Height = Height, 
                              HorizontalAlignment = HorizontalAlignment.Stretch,
                              Top = Top,
                              Left = Left, 
                              GadgetName = @"button",
                              MetadataTooltip = Tooltip
                      };

            //outer rectangle
            var outerRect = new RectangleView(new Rectangle())
                            {
                                    Fill = GetBrush(BorderColor), 
                                    Width = Width, 
                                    Height = Height, 
                                    CornerRadius = CappedCornerRadius
                            };

            //inner rectangle
            var innerRect = new RectangleView(new Rectangle())
                            {
                                    Fill = GetBrush(Background), 
                                    HorizontalAlignment = HorizontalAlignment.Center, 
                                    VerticalAlignment = VerticalAlignment.Center, 
                                    Width = ContentWidth, 
                                    Height = ContentHeight,
                                    CornerRadius = System.Math.Max(CappedCornerRadius - CappedBorderThickness, 0)
                            };

            //this is the text (label content)
            var text = new TextBlockView(new TextBlock())
                       {
                               Width = ContentWidth, 
                               Height = ContentHeight, 
                               FontSize = FontSize, 
                               FontFamily = HmiGraphicTemplateManager.Current.GetFontFamily(FontFamily),
                               FontWeight = BoldText ? FontWeights.Bold : FontWeights.Normal,
                               FontStyle = ItalicText ? FontStyles.Italic : FontStyles.Normal,
                               Color = GetBrush(Foreground), 
                               HorizontalAlignment = HorizontalAlignment, 
                               VerticalAlignment = VerticalAlignment,
                               Text = Text ?? GT._(@"no text")
                       };

            // The inner corner radius subtracts the border thickness so the inner corners follow
            // the outer ones, clamped at zero: radius 10 with border 3 gives 7, and radius 2 with
            // border 5 gives 0. Children are added as outer rectangle, then inner rectangle, then
            // text.
            ret.AddChildren(outerRect, innerRect, text);            
            View = ret;
        }
    }
}
