/*
 * Builds the live view of a gadget that steps a linked value down and up. It draws a framed
 * background, an optional value display in the middle, and decrement and increment image buttons
 * on the left and right. Each button is wrapped with an action that gets the segment, the min and
 * max limits and the step. When the value is shown, a text evaluator keeps a text block in step
 * with the segment. If the value is also interactive, typed input passes through a converter and
 * is committed to the segment's ValueToWrite. Dispose releases the evaluator after the base.
 */
using System;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Actions;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Converters;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.ElementWrappers;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Evaluators_Refactor;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Wrappers;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;
using RALROVO.SharkPLC.ImageParser;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.LiveGadgets
{
    public sealed class LiveAnalogSetterGadgetView : LinkedLiveGadgetBaseView, IDisposable
    {
        #region Members

        /// <summary>
        /// Created only when ValueVisible is true, so it stays null otherwise; it is released in
        /// Dispose.
        /// </summary>
        private TextEvaluator<TextBlockView> m_TextEvaluator;

        #endregion

        #region Constructor(s)

        public LiveAnalogSetterGadgetView(GadgetBase definition, IHmiPageView parent, HmiCommissioningContext context)
            : base(definition, parent, context)
        {
            InitializeView();
        }

        #endregion

        #region Properties

        /// <summary>
        /// These getters read the definition on every access instead of caching, so each call sees
        /// the definition's values at that moment.
        /// </summary>
        public double? MinValue => GadgetProperties.MinValueProperty.Get(Definition);

        public double? MaxValue => GadgetProperties.MaxValueProperty.Get(Definition);

        public double? StepValue => GadgetProperties.StepValueProperty.Get(Definition);

        /// <summary>
        /// Each access does a fresh lookup through the resources manager, and the result may be
        /// null, which the buttons handle with ?. on Source.
        /// </summary>
        public HmiImageResource IncreaseImageResource => HmiResourcesManager.Current.GetImageResource(GadgetProperties.IncreaseButtonSourceProperty.Get(Definition));

        public HmiImageResource DecreaseImageResource => HmiResourcesManager.Current.GetImageResource(GadgetProperties.DecreaseButtonSourceProperty.Get(Definition));

        public GadgetImageStretch IncreaseStretch => GadgetProperties.IncreaseButtonStretchProperty.Get(Definition);

        public GadgetImageStretch DecreaseStretch => GadgetProperties.DecreaseButtonStretchProperty.Get(Definition);

        public string Text => GadgetProperties.TextProperty.Get(Definition);

        public bool AutomatedSpaces => GadgetProperties.AutomatedSpacesProperty.Get(Definition);

        public bool ValueVisible => GadgetProperties.ValueVisibleProperty.Get(Definition);

        public bool InteractiveValue => GadgetProperties.InteractiveValueProperty.Get(Definition);

        /// <summary>
        /// Integer split of the content width. With the value shown, the two buttons take a quarter
        /// each and leave the middle to the indicator; otherwise they take half each. For
        /// ContentWidth 200 that gives 50 with the value shown and 100 without; for 201 it gives
        /// 50, and the indicator gets 101.
        /// </summary>
        private int ButtonWidth => ContentWidth / (ValueVisible ? 4 : 2);

        #endregion

        #region Private Methods

        protected override void InitializeView()
        {
            LayoutPanelView canvas = new LayoutPanelView
            {
                Width = Width,
                Height = Height
            };

            RectangleView border = new RectangleView
            {
                Fill = GetBrush(BorderColor),
                HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                VerticalAlignment = System.Windows.VerticalAlignment.Stretch,
                CornerRadius = CappedCornerRadius
            };

            RectangleView content = new RectangleView
            {
                Width = ContentWidth,
                Height = ContentHeight,
                Fill = GetBrush(Background),
                VerticalAlignment = System.Windows.VerticalAlignment.Stretch,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                CornerRadius = ContentCappedCornerRadius
            };

            // The resulting child order is border, content, value indicator, decrement button,
            // then increment button.
            canvas.AddChildren(border, content);

            InitializeValueIndicator(canvas);
            InitializeDecrementButton(canvas);
            InitializeIncrementButton(canvas);

            View = canvas;
        }

        private void InitializeIncrementButton(LayoutPanelView view)
        {
            ImageView image = new ImageView
            {
                ImageStretch = IncreaseStretch.IsStretch(),
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                Source = IncreaseImageResource?.Source
            };

            // The image is sized to the button slot rather than the whole content area, so it fits
            // its quarter or half of the width.
            UpdateImageSize(image, this.ButtonWidth, this.ContentHeight, this.IncreaseImageResource, this.IncreaseStretch);

            // A null step reaches the action as 0, while the text converter further down receives
            // the nullable step unchanged.
            IncrementValueAction action = new IncrementValueAction(base.Segment, this.MinValue, this.MaxValue, this.StepValue ?? 0);
            InteractionWrapper wrapper = new InteractionWrapper(image, action);

            view.AddChild(wrapper);
        }

        private void InitializeDecrementButton(LayoutPanelView view)
        {
            ImageView image = new ImageView
            {
                ImageStretch = this.DecreaseStretch.IsStretch(),
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                Source = this.DecreaseImageResource?.Source
            };

            UpdateImageSize(image, this.ButtonWidth, this.ContentHeight, this.DecreaseImageResource, this.DecreaseStretch);

            // This uses the same segment, limits and step as the increment button, so both buttons
            // work on one range.
            DecrementValueAction action = new DecrementValueAction(base.Segment, this.MinValue, this.MaxValue, this.StepValue ?? 0);
            InteractionWrapper wrapper = new InteractionWrapper(image, action);

            view.AddChild(wrapper);
        }

        private void InitializeValueIndicator(LayoutPanelView view)
        {
            // When ValueVisible is false, nothing is added and m_TextEvaluator stays null.
            if (ValueVisible)
            {
                LayoutPanelView panel = new LayoutPanelView
                {
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                    VerticalAlignment = System.Windows.VerticalAlignment.Center,
                    Width = this.ContentWidth - 2 * this.ButtonWidth
                };

                TextBlockView block = new TextBlockView
                {
                    FontSize = this.FontSize,
                    FontFamily = HmiGraphicTemplateManager.Current.GetFontFamily(this.FontFamily),
                    FontWeight = this.BoldText ? System.Windows.FontWeights.Bold : System.Windows.FontWeights.Normal,
                    FontStyle = this.ItalicText ? System.Windows.FontStyles.Italic : System.Windows.FontStyles.Normal,
                    Color = GetBrush(this.Foreground),
                    HorizontalAlignment = this.HorizontalAlignment,
                    VerticalAlignment = this.VerticalAlignment
                };

                // The evaluator is given Text, Format, Unit and AutomatedSpaces, and it pushes
                // each result into block.Text through the setter lambda.
                m_TextEvaluator = new TextEvaluator<TextBlockView>(this.Segment, block, (target, value) => target.Text = value, this.Text, this.Format, this.Unit, this.AutomatedSpaces);

                // In interactive mode the same block is wrapped in an input wrapper instead of
                // being added directly, so the block goes into the panel exactly once on either
                // branch.
                if (this.InteractiveValue)
                {
                    // The converter gets the variable type plus the same limits and step that the
                    // buttons' actions receive.
                    ITextValueConverter converter = TextValueConverterFactory.Create(this.VariableType, this.MinValue, this.MaxValue, this.StepValue);
                    TextInputWrapper input = new TextInputWrapper(block, converter, this.VariableType)
                    {
                        CommitCallback = value => this.Segment.ValueToWrite = value
                    };

                    panel.AddChild(input);
                }
                else
                {
                    panel.AddChild(block);
                }

                view.AddChild(panel);
            }
        }

        #endregion

        #region IDisposable Implementation

        public override void Dispose()
        {
            // The base is disposed first and the evaluator second; when ValueVisible was false,
            // the field is null at this point.
            base.Dispose();
            DisposeHelpers.Cleanup(ref m_TextEvaluator);
        }

        #endregion
    }
}
