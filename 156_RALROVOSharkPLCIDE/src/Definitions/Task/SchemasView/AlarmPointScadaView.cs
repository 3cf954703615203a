/*
 * Adapts the alarm-point gadget view for SCADA export. It binds the gadget's variable as a
 * LinkedScadaVariable and supplies SCADA evaluator and set-value action parts. When the element's
 * data is built, it points those parts at SCADA data-point URIs with ACK and RESET commands.
 */
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.Task.SchemasView
{
	public class AlarmPointScadaView : AlarmPointGadgetView
	{
		public AlarmPointScadaView(GadgetBase gadget, object parent)
			: base(gadget, parent)
		{
		}

		/// <summary>
		/// Rebuilds the link from the gadget's VariableProperty; with no variable set the field
		/// becomes null, and GetHmiData then skips the SCADA wiring.
		/// </summary>
		protected override void UpdateAlarmPointVariable()
		{
			HmiLinkBase variable = GadgetProperties.VariableProperty.Get(WrappedItem);
			m_AlarmPointLinkedVariable = variable != null
				? new LinkedScadaVariable(GadgetProperties.VariableProperty, variable, true)
				: null;
		}

		protected override StateEvaluatorBase CreateStateEvaluator()
		{
			var evaluator = new ScadaStateEvaluator();

			return evaluator;
		}

		protected override SetValueAction<string> CreateSetValueAction()
		{
			return new ScadaSetValueAction();
		}

		/// <summary>
		/// The base call runs first, then the parts get their references; a link that is not a
		/// LinkedScadaVariable leaves them untouched here.
		/// </summary>
		public override HmiElement GetHmiData()
		{
			HmiElement hmiElement = base.GetHmiData();

			LinkedScadaVariable linkedVariable = m_AlarmPointLinkedVariable as LinkedScadaVariable;
			if (linkedVariable != null)
			{
				// The evaluator reads the data point's ActiveStates property, while the three
				// actions write to the data point itself: acknowledge sends ACK, and both reset
				// actions send RESET.
				m_Part_StateEvaluator.VariableReference = linkedVariable.CreatePropertyUri("ActiveStates");

		        m_Part_ActiveState_AcknowledgeAction.VariableReference = linkedVariable.CreateDpUri();
		        m_Part_ActiveState_AcknowledgeAction.Value = "ACK";
		        m_Part_MemoryAcknowledgedState_ResetAction.VariableReference = linkedVariable.CreateDpUri();
		        m_Part_MemoryAcknowledgedState_ResetAction.Value = "RESET";
		        m_Part_MemoryState_ResetAction.VariableReference = linkedVariable.CreateDpUri();
		        m_Part_MemoryState_ResetAction.Value = "RESET";
			}

			return hmiElement;
		}
	}
}
