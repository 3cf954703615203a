/*
 * Adapts the digital setter buttons gadget view to a SCADA-linked variable. UpdateValueVariable
 * stores the gadget's link as a LinkedScadaVariable, or null when the property is unlinked. The
 * state evaluator factory and the set and unset action factories produce SCADA evaluators and
 * left-button-down value writes for Mask and Value mappings. GetHmiData first lets the base build
 * the element. It then points every state-change action at the variable's datapoint URI and every
 * state evaluator at its "ActiveStates" property, but only when the value variable is
 * SCADA-linked.
 */
using System.Windows;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.NetCore.JalmeDor.RT2Com;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.HmiData;

namespace RALROVO.SharkPLC.IDE.Definitions.Task.SchemasView
{
	public class DigitalSetterButtonsScadaView: Views.HmiGraphicEditor.DigitalSetterButtonsView
	{
		#region Constructors

		public DigitalSetterButtonsScadaView(Definitions.HmiGraphicEditor.GadgetBase gadget, object parent) :
			base(gadget, parent)
		{
		}

		#endregion

		#region Methods

		protected override void UpdateValueVariable()
		{
			HmiLinkBase? linkBase = GadgetProperties.VariableProperty.Get(WrappedItem);
			// When the property has no link, the value variable becomes null, and GetHmiData then
			// leaves all references untouched.
			m_ValueVariable = linkBase != null ? new LinkedScadaVariable(GadgetProperties.VariableProperty, linkBase) : null;
		}

		protected override StateEvaluatorBase CreateStateEvaluator(HmiGraphicStateMappings stateMappings,
			HmiGraphicStateMapping currentMapping, StateMappingType mappingType, ElementaryType variableType,
			out string setStateString, out string unsetStateString)
		{
			// The base call runs only to fill the two out strings; its returned evaluator is
			// discarded.
			base.CreateStateEvaluator(stateMappings, currentMapping, mappingType, variableType, out setStateString, out unsetStateString);

			// A boolean variable with a Value mapping uses the unset string from the base call
			// as its default state.
			if (mappingType == StateMappingType.Value && variableType.IsBoolVariableType())
			{
				return new ScadaStateEvaluator()
				{
					DefaultState = unsetStateString
				};
			}
			// Non-boolean Value mappings and all Mask mappings get a fixed default-state text,
			// chosen by whether currentMapping is flagged as the default state.
			if (mappingType == StateMappingType.Value || mappingType == StateMappingType.Mask)
			{
				string state = currentMapping.IsDefaultState ? "(KNOWN_VALUE)" : "(DEFAULT_VALUE)";
				return new ScadaStateEvaluator()
				{
					DefaultState = state
				};
			}
			// Any other mapping type yields no evaluator.
			return null;
		}

		protected override IOnEventVariableAction CreateSetStateAction(ElementaryType variableType,
			HmiGraphicStateMapping mapping)
		{
			if (mapping == null)
			{
				return null;
			}

			switch (mapping.MappingType)
			{
				case StateMappingType.Mask:
					// The set action of a Mask mapping writes the text or state id with an
					// "_unset" suffix, e.g. text "On" becomes "On_unset".
					return new ScadaSetValueAction()
					{
						Value = SH.Format("{0}_unset", string.IsNullOrWhiteSpace(mapping.Text) ? mapping.GetStateId(variableType) : mapping.Text),
						Event = "onLeftDown"
					};
				case StateMappingType.Value:
					return new ScadaSetValueAction()
					{
						Value = string.IsNullOrWhiteSpace(mapping.Text) ? mapping.GetStateId(variableType) : mapping.Text,
						Event = "onLeftDown"
					};
				default:
					return null;
			}
		}

		protected override IOnEventVariableAction CreateUnsetStateAction(ElementaryType variableType,
			HmiGraphicStateMapping mapping)
		{
			if (mapping == null)
			{
				return null;
			}

			switch (mapping.MappingType)
			{
				// Unlike the set action, Mask unset writes the bare text or state id with no
				// suffix, so text "On" is written as "On".
				case StateMappingType.Mask:
					return new ScadaSetValueAction()
					{
						Value = string.IsNullOrWhiteSpace(mapping.Text) ? mapping.GetStateId(variableType) : mapping.Text,
						Event = "onLeftDown"
					};
				case StateMappingType.Value:
					return new ScadaSetValueAction()
					{
						Value = string.IsNullOrWhiteSpace(mapping.Text) ? mapping.GetStateId(variableType) : mapping.Text,
						Event = "onLeftDown"
					};
				default:
					return null;
			}
		}

		public override HmiElement GetHmiData()
		{
			HmiElement data = base.GetHmiData();
			// References are rewritten only after base.GetHmiData has run, and only for a
			// SCADA-linked variable; otherwise the actions and evaluators keep whatever the base
			// gave them.
			if (m_ValueVariable is LinkedScadaVariable scadaVariable)
			{
				foreach (IOnEventVariableAction stateChangeAction in m_StateChangeActions)
				{
					stateChangeAction.VariableReference = scadaVariable.CreateDpUri();
				}

				foreach (StateEvaluatorBase evaluator in m_StateEvaluators)
				{
					evaluator.VariableReference = scadaVariable.CreatePropertyUri("ActiveStates");
				}
			}
			return data;
		}

		#endregion
	}
}
