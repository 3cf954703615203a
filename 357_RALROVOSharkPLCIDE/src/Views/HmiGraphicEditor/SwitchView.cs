using System.Linq;
using RALROVO.SharkPLC.IDE.HmiData;

namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
    /// <summary>
    /// The editor's view of a switch element (399's <see cref="Switch"/>: one content for each
    /// state, chosen on the device by its evaluators), written from its callers (the state-mapped gadget
    /// views, the digital setter buttons): the editor has no value to evaluate, so it shows one state, the
    /// preview state (the one kept while it is still listed, else the first).
    /// </summary>
    public class SwitchView : HmiElementView<Switch>
    {
        private string m_PreviewState;
        private IHmiElementView m_Content;

        public SwitchView(Switch element)
            : base(element)
        {
        }

        /// <summary>The state shown in the editor.</summary>
        /// <summary>The switch's states (each a state id and its content), as the HMI data holds them.</summary>
        public System.Collections.Generic.List<SwitchState> States => WrappedItem.States;

        public string PreviewState
        {
            get => m_PreviewState;
            private set => DoPropertyChange(ref m_PreviewState, nameof(PreviewState), value);
        }

        /// <summary>
        /// The view of the preview state's content (a panel of rectangles, images and texts, as the digital setter
        /// buttons resize it), or null when it has none or holds another kind of element.
        /// </summary>
        public IHmiElementView Content
        {
            get => m_Content;
            private set => DoPropertyChange(ref m_Content, nameof(Content), value);
        }

        /// <summary>Keeps the preview state while the switch lists it, else takes its first state.</summary>
        public void UpdatePreviewState()
        {
            var states = WrappedItem.States;
            if (!states.Any(s => s.State == PreviewState))
                PreviewState = states.FirstOrDefault()?.State;
        }

        /// <summary>Shows the content of the preview state.</summary>
        public void UpdateContent()
        {
            Content = CreateView(WrappedItem.States.FirstOrDefault(s => s.State == PreviewState)?.Content);
        }

        /// <summary>A panel's view holds a view of each child (its own children are set from them), so every child needs one.</summary>
        private static IHmiElementView CreateView(HmiElement element)
        {
            switch (element)
            {
                case Rectangle rectangle: return new RectangleView(rectangle);
                case Image image: return new ImageView(image);
                case TextBlock text: return new TextBlockView(text);
                case LayoutPanel panel:
                    var children = panel.Children.Select(CreateView).ToArray();
                    if (children.Contains(null))
                        return null;
                    var view = new LayoutPanelView(panel);
                    view.AddChildren(children);
                    return view;
                default: return null;
            }
        }
    }
}
