/*
 * Adapts the alarm gadget view for SCADA export. InitializeView swaps the acknowledge action and
 * the two reset actions for ScadaSetValueAction instances fired on left mouse down.
 * Property-change handling keeps their confirmation messages current. GetHmiData points the state
 * evaluator at the linked data point's ActiveStates property and the actions at the data point
 * URI; all SCADA wiring is skipped when no variable is set.
 */
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.Task.SchemasView
{
	public class AlarmScadaView : AlarmGadgetView
	{
		public AlarmScadaView(GadgetBase gadget, object parent)
			: base(gadget, parent)
		{
		}

		/// <summary>
		/// Null when the gadget has no variable, which makes GetHmiData leave the parts unwired.
		/// </summary>
		protected override void UpdateAlarmVariable()
		{
			HmiLinkBase variable = GadgetProperties.VariableProperty.Get(WrappedItem);
			m_AlarmVariable = variable != null ? new LinkedScadaVariable(GadgetProperties.VariableProperty, variable, true) : null;
		}

		protected override void InitializeView()
		{
			base.InitializeView();

			// Replaces the actions the base created. Both reset actions send RESET and the
			// acknowledge action sends ACK; each takes the confirmation message current at this
			// moment.
			m_Part_ResetAlarmAction1 = new ScadaSetValueAction()
			{
				Event = "onLeftDown",
				ConfirmationMessage = ConfirmAlarmResetMessage,
				Value = "RESET"
			};
			m_Part_ResetAlarmAction2 = new ScadaSetValueAction()
			{
				Event = "onLeftDown",
				ConfirmationMessage = ConfirmAlarmResetMessage,
				Value = "RESET"
			};
			m_Part_AcknowledgeAlarmAction = new ScadaSetValueAction()
			{
				Event = "onLeftDown",
				ConfirmationMessage = ConfirmAlarmAcknowledgeMessage,
				Value = "ACK"
			};

		    UpdateSwitchStates(LocalStateMappings);
		}

		protected override void OnWrappedItemPropertyChanged(string propertyName)
		{
			base.OnWrappedItemPropertyChanged(propertyName);

			// Only the confirmation text is refreshed here; value, event and variable reference
			// keep what was set.
			if (propertyName.Equals(GadgetProperties.ConfirmAlarmAcknowledgeProperty.Name))
			{
				var action = m_Part_AcknowledgeAlarmAction as ScadaSetValueAction;
				if (action != null)
				{
					action.ConfirmationMessage = ConfirmAlarmAcknowledgeMessage;
				}
			}

			if (propertyName.Equals(GadgetProperties.ConfirmAlarmResetProperty.Name))
			{
				var action1 = m_Part_ResetAlarmAction1 as ScadaSetValueAction;
				var action2 = m_Part_ResetAlarmAction2 as ScadaSetValueAction;
				// Both reset actions are updated together, and only when both are
				// ScadaSetValueAction; if either isn't, neither changes.
				if (action1 != null && action2 != null)
				{
					action1.ConfirmationMessage = ConfirmAlarmResetMessage;
					action2.ConfirmationMessage = ConfirmAlarmResetMessage;
				}
			}
		}

		protected override StateEvaluatorBase CreateStateEvaluator()
		{
			var evaluator = new ScadaStateEvaluator();

			return evaluator;
		}

		public override HmiElement GetHmiData()
		{
			HmiElement hmiElement = base.GetHmiData();

			LinkedScadaVariable linkedVariable = m_AlarmVariable as LinkedScadaVariable;
			if (linkedVariable != null)
			{
				m_Part_StateEvaluator.VariableReference = linkedVariable.CreatePropertyUri("ActiveStates");

				// Each action is type-checked before use, so parts of another action type keep
				// their references; the two reset actions are wired only when both are
				// ScadaSetValueAction.
				var setValueAction = m_Part_AcknowledgeAlarmAction as ScadaSetValueAction;
				if (setValueAction != null)
				{
					setValueAction.VariableReference = linkedVariable.CreateDpUri();
				}

				var resetAction1 = m_Part_ResetAlarmAction1 as ScadaSetValueAction;
				var resetAction2 = m_Part_ResetAlarmAction2 as ScadaSetValueAction;
				if (resetAction1 != null && resetAction2 != null)
				{
					resetAction1.VariableReference = linkedVariable.CreateDpUri();
					resetAction2.VariableReference = linkedVariable.CreateDpUri();
				}
			}

			return hmiElement;
		}
	}
}
