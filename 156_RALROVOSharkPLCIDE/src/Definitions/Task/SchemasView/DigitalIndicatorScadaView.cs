/*
 * Adapts the digital indicator gadget view for SCADA export. The value variable is linked as a
 * LinkedScadaVariable, and the state evaluator's default state comes from the default local
 * mapping. GetHmiData points the evaluator at the data point's ActiveStates property.
 */
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.Task.SchemasView
{
	public class DigitalIndicatorScadaView : DigitalIndicatorGadgetView
	{
		public DigitalIndicatorScadaView(GadgetBase gadget, object parent)
			: base(gadget, parent)
		{
		}

		protected override void UpdateValueVariable()
		{
			HmiLinkBase variable = GadgetProperties.VariableProperty.Get(WrappedItem);
			m_ValueVariable = variable != null ? new LinkedScadaVariable(GadgetProperties.VariableProperty, variable, true) : null;
		}

		protected override StateEvaluatorBase CreateStateEvaluator()
		{
			var evaluator = new ScadaStateEvaluator();

			// With no local mappings or no default mapping, DefaultState is not set and keeps the
			// evaluator's initial value. The id is computed against VariableTypeSnapshot.
			HmiGraphicStateMapping defaultMapping = LocalStateMappings?.GetDefaultStateMapping();
			if (defaultMapping != null)
			{
				evaluator.DefaultState = StateMappingHelper.GetStateId(defaultMapping, VariableTypeSnapshot, false);
			}

			return evaluator;
		}

		public override HmiElement GetHmiData()
		{
			HmiElement hmiElement = base.GetHmiData();

			LinkedScadaVariable linkedVariable = m_ValueVariable as LinkedScadaVariable;
			// Skipped when no variable is linked or the link is not a LinkedScadaVariable.
			if (linkedVariable != null)
			{
				m_Part_StateEvaluator.VariableReference = linkedVariable.CreatePropertyUri("ActiveStates");
			}

			return hmiElement;
		}
	}
}
