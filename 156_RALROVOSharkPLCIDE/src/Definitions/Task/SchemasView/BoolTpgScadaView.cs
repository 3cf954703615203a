/*
 * Adapts the Boolean TPG gadget view for SCADA export. UpdateVariables links the main variable as
 * a LinkedScadaVariable and derives value, exceptions, output and default-value links from it,
 * giving each derived link placeholder offset data. UpdateStateDefinitions turns the Bool state
 * mappings into ScadaTpgState entries on the set-value action. GetHmiData points the evaluator and
 * the action's schedule, exception and default references at properties of the linked data point.
 */
using System.Linq;
using Data.XmlMapping;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.Task.SchemasView
{
	public class BoolTpgScadaView : BoolTpgGadgetView
	{
		public BoolTpgScadaView(GadgetBase gadget, object parent)
			: base(gadget, parent)
		{
		}

		protected override StateEvaluatorBase CreateStateEvaluator()
		{
		    ScadaStateEvaluator evaluator;

			// Without local mappings the default state is an empty string; otherwise it is the
			// state id computed for the default mapping as a Bool.
			if (m_LocalStateMappings == null)
			{
				evaluator = new ScadaStateEvaluator();
				evaluator.DefaultState = string.Empty;
			}
		    else
			{
				evaluator = new ScadaStateEvaluator();
				evaluator.DefaultState = StateMappingHelper.GetStateId(m_LocalStateMappings.GetDefaultStateMapping(), ElementaryType.Bool, false);
			}

			return evaluator;
		}

		protected override void UpdateVariables()
		{
			// All five links are cleared first, so when no variable is set every one stays null.
			m_TpgValueVariable = null;
			m_OutVariable = null;
			m_ExceptionsVariable = null;
			m_DefaultValueVariable = null;
			m_TpgVariable = null;

			HmiLinkBase tpgVariable = GadgetProperties.VariableProperty.Get(WrappedItem);
			if (tpgVariable != null)
			{
				m_TpgVariable = new LinkedScadaVariable(GadgetProperties.VariableProperty, tpgVariable, false);
				// Each derived link is named by a prefix plus the source path preview; for a
				// PathPreview of X the names are tpgValue_X, exceptions_X, out_X and
				// defaultValue_X.
				m_TpgValueVariable =
					HmiExportConstants.CreateTpgValueVariableLinks(tpgVariable)
						.Select(
							l =>
								new LinkedVariable(GadgetProperties.TpgValueLinkProperty, string.Format("tpgValue_{0}", l.PathPreview),
									l, true)).ToArray();

				// The exceptions link is single and optional; a null result leaves
				// m_ExceptionsVariable null while the array links are still built.
				HmiLinkBase exceptionsVariable = HmiExportConstants.CreateTpgExceptionsVariablePath(tpgVariable);
				if (exceptionsVariable != null)
					m_ExceptionsVariable = new LinkedVariable(GadgetProperties.TpgExceptionsLinkProperty,
						string.Format("exceptions_{0}", exceptionsVariable.PathPreview), exceptionsVariable, true);

				m_OutVariable =
					HmiExportConstants.CreateTpgOutVariableLinks(tpgVariable)
						.Select(
							l =>
								new LinkedVariable(GadgetProperties.TpgOutputLinkProperty, string.Format("out_{0}", l.PathPreview), l, true))
						.ToArray();

				m_DefaultValueVariable =
					HmiExportConstants.CreateTpgDefaultValueVariableLinks(tpgVariable)
						.Select(
							l =>
								new LinkedVariable(GadgetProperties.TpgDefaultValueLinkProperty,
									string.Format("defaultValue_{0}", l.PathPreview), l, true)).ToArray();

				// Every link except the one whose Property is VariableProperty gets placeholder
				// offset data.
				foreach (LinkedVariable variable in LinkedVariables)
				{
					if (variable.Property == GadgetProperties.VariableProperty)
						continue;

					variable.OffsetData = HmiOffsetData.Placeholder;
				}
			}
		}

		protected override TpgSetValueActionBase CreateTpgSetValueAction()
		{
			return new ScadaTpgSetValueAction();
		}

		protected override void UpdateStateDefinitions(HmiGraphicBoolTPGStateMappings stateMappings)
		{
			// Mappings are ordered by Value, highest first, and each becomes a state with its Bool
			// state id, text and foreground colour. The array is then assigned through a cast to
			// ScadaTpgSetValueAction, the type CreateTpgSetValueAction returns.
			ScadaTpgState[] states = stateMappings.OrderByDescending(mapping => mapping.Value).Select(stateMapping =>
			{
				var scadaTpgState = new ScadaTpgState();
				scadaTpgState.Value = StateMappingHelper.GetStateId(stateMapping, ElementaryType.Bool, false);
				scadaTpgState.Name = stateMapping.Text;
				scadaTpgState.Color = stateMapping.ForegroundColor;
				return scadaTpgState;
			}).ToArray();

			(m_Part_SetValueAction as ScadaTpgSetValueAction).StateDefinitions = states;
		}

		public override HmiElement GetHmiData()
		{
			HmiElement hmiData = base.GetHmiData();

			LinkedScadaVariable linkedVariable = m_TpgVariable as LinkedScadaVariable;
		    if (linkedVariable != null)
			{
				// Schedules and exceptions both refer to the data point's Source property. The
				// default value uses DefaultValue, and the evaluator reads ActualBoolValue.
				m_Part_StateEvaluator.VariableReference = linkedVariable.CreatePropertyUri("ActualBoolValue");

				m_Part_SetValueAction.SchedulesVarRef = linkedVariable.CreatePropertyUri("Source");
				m_Part_SetValueAction.ExceptionsVarRef = linkedVariable.CreatePropertyUri("Source");
				m_Part_SetValueAction.DefaultVarRef = linkedVariable.CreatePropertyUri("DefaultValue");
			}

			return hmiData;
		}
	}
}
