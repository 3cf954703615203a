using System.Linq;
using RALROVO.SharkPLC.IDE.HmiData;

namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
    /// <summary>
    /// issue 32: the editor's view of a switch element (399's <see cref="Switch"/>: one content for each
    /// state, chosen on the device by its evaluators), written from its callers (the state-mapped gadget
    /// views, the digital setter buttons): the editor has no value to evaluate, so it shows one state, the
    /// preview state (the one kept while it is still listed, else the first).
    /// </summary>
    public class SwitchView : HmiElementView<Switch>
    {
        private string m_PreviewState;
        private HmiElement m_Content;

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

        /// <summary>The content of the preview state, or null.</summary>
        public HmiElement Content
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
            Content = WrappedItem.States.FirstOrDefault(s => s.State == PreviewState)?.Content;
        }
    }
}
