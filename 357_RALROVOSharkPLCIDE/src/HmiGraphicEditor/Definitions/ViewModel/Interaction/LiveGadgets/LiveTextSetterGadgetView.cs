using HorizontalAlignment = System.Windows.HorizontalAlignment;
using VerticalAlignment = System.Windows.VerticalAlignment;
using System;
using System.Windows;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Converters;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.ElementWrappers;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Elements;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Evaluators_Refactor;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;
using RALROVO.SharkPLC.ImageParser;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.LiveGadgets
{
    /// <summary>
    /// Represents a text setter view.
    /// </summary>
    public sealed class LiveTextSetterGadgetView : LinkedLiveGadgetBaseView
    {
        /// <summary>
        /// Holds the evaluator only while ValueVisible is true; otherwise it stays null and Cleanup
        /// has nothing to release.
        /// </summary>
        private IDisposable m_TextEvaluator;

        public LiveTextSetterGadgetView(GadgetBase definition, IHmiPageView parent, HmiCommissioningContext context)
            : base(definition, parent, context)
        {
            InitializeView();
        }

        #region public interface

        /// <summary>
        /// Determines the minimum value the setter service recognizes.
        /// </summary>
        /// <remarks>
        /// Settings of this property are persisted.
        /// </remarks>
        public double? MinValue => GadgetProperties.MinValueProperty.Get(Definition);

        /// <summary>
        /// Determines the maximum value the setter service recognizes.
        /// </summary>
        /// <remarks>
        /// Settings of this property are persisted.
        /// </remarks>
        public double? MaxValue => GadgetProperties.MaxValueProperty.Get(Definition);

        /// <summary>
        /// Determines the step value the setter service recognizes.
        /// </summary>
        /// <remarks>
        /// Settings of this property are persisted.
        /// </remarks>
        public double? StepValue => GadgetProperties.StepValueProperty.Get(Definition);

        /// <summary>
        /// Determines the text of the content of this view.
        /// </summary>
        /// <remarks>
        /// Settings of this property are persisted.
        /// </remarks>
        public string Text => GadgetProperties.TextProperty.Get(Definition);

        /// <summary>
        /// Determines whether spaces get automatically inserted into the evaluated expression.
        /// </summary>
        public bool AutomatedSpaces => GadgetProperties.AutomatedSpacesProperty.Get(Definition);

        /// <summary>
        /// Determines whether the value of the setter service is visible by default in commissioning mode.
        /// </summary>
        public bool ValueVisible => GadgetProperties.ValueVisibleProperty.Get(Definition);

        /// <summary>
        /// Resolved again from the resource manager on every access; the view reads it twice.
        /// </summary>
        public HmiImageResource ImageResource => HmiResourcesManager.Current.GetImageResource(GadgetProperties.SourceProperty.Get(Definition));

        #endregion

        /// <summary>
        /// Layers: border, background, optional image, then the text wrapped in the input wrapper
        /// so the image sits beneath the text.
        /// </summary>
        protected override void InitializeView()
        {
            var masterContainer = new LayoutPanelView
                                  {
                                          Width = Width,
                                          Height = Height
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
            if (ImageResource != null)
            {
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

            var text = new TextBlockView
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
                               Text = Text
                       };

            // When the value is visible, the evaluator overwrites the static Text with the
            // formatted variable value; otherwise Text stays as entered.
            if (ValueVisible)
            {
                // initialize the segment binder which feeds the rendered text of the text output with content
                m_TextEvaluator = new TextEvaluator<TextBlockView>(
                        Segment, 
                        text, 
                        (target, value) => target.Text = value, 
                        Text, 
                        Format, 
                        Unit,
                        AutomatedSpaces);
            }

            // initialize the text setter wrapper which provides input functionality
            var converter = TextValueConverterFactory.Create(VariableType, MinValue, MaxValue, StepValue);
            // The converter applies the type, min, max and step; the commit only sets
            // Segment.ValueToWrite and leaves the actual write to the segment.
            var textSetter = new TextInputWrapper(text, converter, VariableType)
                             {
                                     CommitCallback = value =>
                                                      {
                                                          // trigger commit on the variable
                                                          Segment.ValueToWrite = value;
                                                      }
                             };

            // add to master canvas
            masterContainer.AddChild(textSetter);

            View = masterContainer;
        }

        /// <inheritdoc/>
        public override void Dispose()
        {
            base.Dispose();
            // The base is released before the evaluator, so the evaluator is cleaned up last.
            RALROVO.Core.Utility.DisposeHelpers.Cleanup(ref m_TextEvaluator);
        }
    }
}
