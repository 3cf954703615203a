using System.Collections.Generic;
using System.Linq;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.HmiData;

namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
    /// <summary>
    /// Written from its callers (the gadget definitions, 156's SCADA variant that overrides its
    /// evaluator, its variable and its next-state action) and from its live counterpart: the
    /// digital indicator's view of the mapped states, where clicking a state writes the next one,
    /// the mappings taken in order without the unknown-value one, the last stepping back to the first.
    /// </summary>
    public class DigitalSetterGadgetView : DigitalIndicatorGadgetView
    {
        /// <summary>The click actions of the states, rebuilt with them; the export points them at the variable.</summary>
        protected List<IOnEventVariableAction> m_StateChangeActions = new List<IOnEventVariableAction>();

        public DigitalSetterGadgetView(GadgetBase gadget, object parent) : base(gadget, parent) { }

        protected override void InitializeView()
        {
            base.InitializeView();
            m_Part_LayoutPanel.GadgetName = "digitalsetter";
        }

        protected override void UpdateSwitchStates(HmiGraphicStateMappings mappings)
        {
            m_StateChangeActions.Clear();
            base.UpdateSwitchStates(mappings);
        }

        protected override SwitchState GetSwitchState(HmiGraphicStateMapping mapping)
        {
            var switchState = base.GetSwitchState(mapping);
            var action = CreateSwitchToNextStateAction(mapping);
            if (action != null && switchState.Content is LayoutPanel content)
            {
                content.Actions.Add(action);
                m_StateChangeActions.Add(action);
            }
            return switchState;
        }

        /// <summary>The action writing the state after the mapping's; null for the unknown-value mapping.</summary>
        protected virtual IOnEventVariableAction CreateSwitchToNextStateAction(HmiGraphicStateMapping mapping)
        {
            var cycle = (LocalStateMappings ?? Enumerable.Empty<HmiGraphicStateMapping>()).Where(m => !m.IsUnknownValue).ToList();
            int index = cycle.IndexOf(mapping);
            if (index == -1)
                return null;

            var next = cycle[(index + 1) % cycle.Count];
            var variableType = VariableTypeSnapshot;
            IOnEventVariableAction action;
            if (next.MappingType == StateMappingType.Mask)
                action = CreateSetMaskAction(next.AndMask, next.NopMask, variableType);
            else if (variableType.Equals(ElementaryType.Bool))
                action = CreateBoolSetValueAction(next.Value == decimal.One);
            else
                action = CreateNumericalSetValueActionOrDefault(variableType, (double)next.Value, ElementaryType.Int);
            if (action != null)
                action.Event = "onLeftDown";
            return action;
        }

        public override HmiElement GetHmiData()
        {
            var data = base.GetHmiData();
            foreach (var action in m_StateChangeActions)
                action.VariableReference = m_ValueVariable?.Uri;
            return data;
        }
    }
}
