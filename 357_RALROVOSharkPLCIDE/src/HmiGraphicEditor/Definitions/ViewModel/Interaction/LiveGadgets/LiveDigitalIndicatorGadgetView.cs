/*
 * Builds the live view of a digital indicator. It draws a framed background, an optional static
 * image, and a switch view whose visible state follows the linked segment. Each state mapping
 * becomes a switch state whose panel comes from a factory closed over that mapping. Mappings
 * flagged as unknown or default supply the switch's fallback state ids. A state evaluator built
 * from the same mappings and segment sets the switch's State, and Dispose releases it after the
 * base.
 */
using System.Collections.Generic;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Elements;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Evaluators_Refactor;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.LiveGadgets
{
    public sealed class LiveDigitalIndicatorGadgetView : LiveStateMappedGadgetViewBase
    {
        #region Members

        /// <summary>
        /// Set at the end of InitializeView and released in Dispose.
        /// </summary>
        private IStateEvaluator<LiveSwitchView, string> m_StateEvaluator;

        #endregion

        #region Properties

        public HmiImageResource ImageResource => HmiResourcesManager.Current.GetImageResource(GadgetProperties.SourceProperty.Get(Definition));

        #endregion

        #region Constructor(s)

        public LiveDigitalIndicatorGadgetView(GadgetBase definition, object parent, HmiCommissioningContext context)
            : base(definition, parent, context)
        {
            InitializeView();
        }

        #endregion

        public override void Dispose()
        {
            base.Dispose();
            DisposeHelpers.Cleanup(ref m_StateEvaluator);
        }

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
                Width = Width,
                Height = Height,
                Fill = GetBrush(BorderColor),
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

            canvas.AddChildren(border, content);

            // The resource is read once into a local because the property does a new lookup on
            // every access, so the null check and the Source read see the same resource.
            HmiImageResource imageResource = ImageResource;
            // Without an image resource, no image is added and only the switch view sits over the
            // content.
            if (imageResource != null)
            {
                ImageView image = new ImageView
                {
                    ImageStretch = Stretch.IsStretch(),
                    HorizontalAlignment = ImageHorizontalAlignment,
                    VerticalAlignment = ImageVerticalAlignment,
                    ShowAlternateText = false,
                    Source = imageResource.Source
                };

                UpdateImageSize(image, this.ContentWidth, this.ContentHeight, imageResource, this.Stretch);

                canvas.AddChild(image);
            }

            // These stay null when no mapping carries the flag; if several mappings do, the last
            // one in StateMappings wins.
            string unknownStateId = null;
            string defaultStateId = null;

            List<LiveSwitchView.SwitchState> states = new List<LiveSwitchView.SwitchState>();

            foreach (HmiGraphicStateMapping mapping in base.StateMappings)
            {
                string stateId = mapping.GetStateId(this.VariableType);

                if (mapping.IsUnknownValue)
                {
                    unknownStateId = stateId;
                }

                if (mapping.IsDefaultState)
                {
                    defaultStateId = stateId;
                }

                // The state panel is not built here but only when the switch view calls the
                // factory. Each lambda captures its own mapping, because a foreach variable is
                // fresh on every iteration.
                states.Add(new LiveSwitchView.SwitchState { StateId = stateId, ViewFactory = () => CreateStatePanel(mapping) });
            }

            LiveSwitchView switchView = new LiveSwitchView(states, unknownStateId, defaultStateId);

            canvas.AddChild(switchView);

            // Built last, once the switch view is in the canvas, from the same mappings and
            // segment; each evaluated value is assigned to the switch's State.
            m_StateEvaluator = StateEvaluatorFactory.Create<LiveSwitchView>(StateMappings, Segment, switchView, (target, value) => target.State = value);
            
            View = canvas;
        }

        #endregion
    }
}
