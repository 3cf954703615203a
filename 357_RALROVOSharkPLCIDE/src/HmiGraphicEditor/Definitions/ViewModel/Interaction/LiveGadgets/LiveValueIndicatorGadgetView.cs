/*
 * Displays a linked variable's value as text on a bordered background with an optional image.
 * InitializeView, called once from the constructor, layers an outer border rectangle, an inner
 * content rectangle, the image when its resource has a source, and a text block. It then attaches
 * a TextEvaluator that writes formatted text from the Segment into the text block. The evaluator
 * is kept in a field so Dispose can release it after the base class cleanup.
 */
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using VerticalAlignment = System.Windows.VerticalAlignment;
using System;
using System.Windows;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Evaluators_Refactor;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.LiveGadgets
{
    /// <summary>
    /// Represents an indicator view that represents the contents of a variable as text.
    /// </summary>
    public class LiveValueIndicatorGadgetView : LinkedLiveGadgetBaseView
    {
        /// <summary>
        /// Created in InitializeView and released in Dispose; it is held only as an IDisposable.
        /// </summary>
        private IDisposable m_TextEvaluator;

        public LiveValueIndicatorGadgetView(GadgetBase definition, object parent, HmiCommissioningContext context)
            : base(definition, parent, context)
        {
            InitializeView();
        }

        #region public interface

        /// <summary>
        /// Determines the format of the representation
        /// </summary>
        public string Text => GadgetProperties.TextProperty.Get(Definition);

        /// <summary>
        /// Passed to the TextEvaluator together with Text, Format and Unit.
        /// </summary>
        public bool AutomatedSpaces => GadgetProperties.AutomatedSpacesProperty.Get(Definition);

        /// <summary>
        /// Looked up through HmiResourcesManager on each access, so InitializeView performs several
        /// lookups for the same image source.
        /// </summary>
        public HmiImageResource ImageResource => HmiResourcesManager.Current.GetImageResource(GadgetProperties.SourceProperty.Get(Definition));

        #endregion

        /// <summary>
        /// Base cleanup runs first, then the evaluator field is released through
        /// DisposeHelpers.Cleanup by reference.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            DisposeHelpers.Cleanup(ref m_TextEvaluator);
        }

        protected override void InitializeView()
        {
            var masterContainer = new LayoutPanelView()
                                  {
                                          Width = Width, 
                                          Height = Height, 
                                          HorizontalAlignment = HorizontalAlignment.Stretch
                                  };

            // outer rectangle
            var outerRect = new RectangleView
                            {
                                    Fill = GetBrush(BorderColor), 
                                    Width = Width, 
                                    Height = Height, 
                                    CornerRadius = CappedCornerRadius
                            };

            // inner rectangle
            var innerRect = new RectangleView
                            {
                                    Fill = GetBrush(Background), 
                                    HorizontalAlignment = HorizontalAlignment.Center, 
                                    VerticalAlignment = VerticalAlignment.Center, 
                                    Width = ContentWidth, 
                                    Height = ContentHeight,
                                    CornerRadius = ContentCappedCornerRadius
                            };

            masterContainer.AddChildren(outerRect, innerRect);

            //this is the text (label content)
            if (ImageResource?.Source != null)
            {
                // Placed in the content area using the image alignment properties rather than the
                // text ones; UpdateImageSize then fits it to ContentWidth by ContentHeight with
                // the chosen Stretch and no rotation.
                var image = new ImageView
                            {                                
                                    ImageStretch = Stretch.IsStretch(),
                                    HorizontalAlignment = ImageHorizontalAlignment, 
                                    VerticalAlignment = ImageVerticalAlignment, 
                                    ShowAlternateText = false,
                                    Source = ImageResource.Source     
                            };
                UpdateImageSize(image, ContentWidth, ContentHeight, ImageResource, Stretch, ImageRotation.Degrees0);

                masterContainer.AddChild(image);
            }

            // Unlike the rectangles, the text block gets no Width, Height or Text here; its
            // content comes from the TextEvaluator set up below.
            var text = new TextBlockView
                       {                               
                               FontSize = FontSize, 
                               FontFamily = HmiGraphicTemplateManager.Current.GetFontFamily(FontFamily),
                               FontWeight = BoldText ? FontWeights.Bold : FontWeights.Normal,
                               FontStyle = ItalicText ? FontStyles.Italic : FontStyles.Normal,
                               Color = GetBrush(Foreground), 
                               HorizontalAlignment = HorizontalAlignment, 
                               VerticalAlignment = VerticalAlignment                                       
                       };
            // The text block is added last, after the rectangles and the optional image.
            masterContainer.AddChild(text);

            // initialize the segment binder which feeds the rendered text of the text output with content
            m_TextEvaluator = new TextEvaluator<TextBlockView>(
                    Segment, 
                    text, 
                    (target, value) => target.Text = value, 
                    Text, 
                    Format, 
                    Unit,
                    AutomatedSpaces);

            // View is assigned only after the evaluator is attached, so the published view already
            // holds a text block wired to the segment.
            View = masterContainer;
        }
    }
}
