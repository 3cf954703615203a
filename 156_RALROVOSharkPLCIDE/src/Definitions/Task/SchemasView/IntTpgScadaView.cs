/*
 * Adapts the integer time-program gadget view to a SCADA-linked variable. UpdateVariables rebuilds
 * the main link plus the value, exceptions, output and default-value link sets derived from it. It
 * marks every linked variable except the main one as a placeholder. UpdateStateDefinitions hands
 * the state list to the SCADA set-value action that CreateTpgSetValueAction supplies. GetHmiData
 * then points the evaluator and that action at properties of the main SCADA variable.
 */
using System.Linq;
using System.Windows.Media;
using RALROVO.NetCore.JalmeDor.RT2Com;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.Task.SchemasView
{
	public class IntTpgScadaView: IntTpgGadgetView
	{
		#region Constructors

		public IntTpgScadaView(Definitions.HmiGraphicEditor.GadgetBase gadget, object parent) :
			base(gadget, parent)
		{
		}

		#endregion

		#region Methods

		protected override StateEvaluatorBase CreateStateEvaluator()
		{
			ScadaStateEvaluator evaluator;

			// With no local mappings, the default state is the empty string.
			if (m_LocalStateMappings == null)
			{
				evaluator = new ScadaStateEvaluator()
				{
					DefaultState = string.Empty
				};
			}
			else
			{
				evaluator = new ScadaStateEvaluator()
				{
					DefaultState = m_LocalStateMappings.GetDefaultStateMapping().GetStateId(ElementaryType.Int)
				};
			}

			return evaluator;
		}

		protected override void UpdateVariables()
		{
			// All five fields are cleared first, so an unlinked property leaves every one of them
			// null.
			m_TpgValueVariable = null;
			m_OutVariable = null;
			m_ExceptionsVariable = null;
			m_DefaultValueVariable = null;
			m_TpgVariable = null;

			HmiLinkBase? tpgLinkBase = GadgetProperties.VariableProperty.Get(WrappedItem);
			if (tpgLinkBase != null)
			{
				m_TpgVariable = new LinkedScadaVariable(GadgetProperties.VariableProperty, tpgLinkBase, false);

				//Value variables
				m_TpgValueVariable =
					HmiExportConstants.CreateTpgValueVariableLinks(tpgLinkBase).Select(l =>
						new LinkedVariable(GadgetProperties.TpgValueLinkProperty, $"tpgValue_{l.PathPreview}", l))
						.ToArray();

				// The exceptions link may not exist, in which case m_ExceptionsVariable stays
				// null.
				HmiLinkBase? exceptionsLinkBase = HmiExportConstants.CreateTpgExceptionsVariablePath(tpgLinkBase);
				if (exceptionsLinkBase != null) m_ExceptionsVariable = new LinkedVariable(GadgetProperties.TpgExceptionsLinkProperty, $"exceptions_{exceptionsLinkBase.PathPreview}", exceptionsLinkBase);

				//out variables
				m_OutVariable = HmiExportConstants.CreateTpgOutVariableLinks(tpgLinkBase).Select(l => new LinkedVariable(GadgetProperties.TpgOutputLinkProperty, $"out_{l.PathPreview}", l))
							.ToArray();

				//default variables
				m_DefaultValueVariable =
					HmiExportConstants.CreateTpgDefaultValueVariableLinks(tpgLinkBase).Select(l =>
						new LinkedVariable(GadgetProperties.TpgDefaultValueLinkProperty, $"defaultValue_{l.PathPreview}", l))
						.ToArray();

				//Setting placeholder for value, which is not editable on runtime
				foreach (LinkedVariable linkedVariable in LinkedVariables)
				{
					// Every linked variable except the main one gets placeholder offset data.
					if (linkedVariable.Property != GadgetProperties.VariableProperty) linkedVariable.OffsetData = HmiOffsetData.Placeholder;
				}
			}
		}

		protected override TpgSetValueActionBase CreateTpgSetValueAction()
		{
			return new ScadaTpgSetValueAction();
		}

		protected override void UpdateStateDefinitions(HmiGraphicIntTPGStateMappings stateMappings)
		{
			// States are ordered by descending Value, so mappings with values 0, 5 and 2 are
			// passed on as 5, 2, 0.
			ScadaTpgState[] scadaStates = stateMappings.OrderByDescending(mapping => mapping.Value).Select(stateMapping => new ScadaTpgState()
			{
				Value = stateMapping.GetStateId(ElementaryType.Int),
				Name = stateMapping.Text,
				Color = stateMapping.ForegroundColor,
			}).ToArray();

			((ScadaTpgSetValueAction)m_Part_SetValueAction).StateDefinitions = scadaStates;
		}

		public override HmiElement GetHmiData()
		{
			HmiElement data = base.GetHmiData();
			if (m_TpgVariable is LinkedScadaVariable scadaVariable)
			{
				// The evaluator follows "ActualIntOutputValue", and both the schedules and the
				// exceptions references point to the same "Source" property.
				m_Part_StateEvaluator.VariableReference = scadaVariable.CreatePropertyUri("ActualIntOutputValue");
				m_Part_SetValueAction.SchedulesVarRef = scadaVariable.CreatePropertyUri("Source");
				m_Part_SetValueAction.ExceptionsVarRef = scadaVariable.CreatePropertyUri("Source");
				m_Part_SetValueAction.DefaultVarRef = scadaVariable.CreatePropertyUri("DefaultValue");
			}
			return data;
		}
		#endregion
	}
}
