/*
 * Adapts the single digital setter gadget to a SCADA-linked variable, where each click advances
 * the variable to the next state. The value variable, default-state evaluator and GetHmiData
 * retargeting work as in the other SCADA setter views. CreateSwitchToNextStateAction cycles
 * through the local mappings that are not unknown-value. It writes the following mapping's text or
 * state id, wrapping from the last mapping back to the first.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using RALROVO.NetCore.JalmeDor.RT2Com;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.Compiler.STLib;

namespace RALROVO.SharkPLC.IDE.Definitions.Task.SchemasView
{
	public class DigitalSetterScadaView: Views.HmiGraphicEditor.DigitalSetterGadgetView
	{
		#region Constructors

		public DigitalSetterScadaView(Definitions.HmiGraphicEditor.GadgetBase gadget, object parent) :
			base(gadget, parent)
		{
		}

		#endregion

		#region Methods

		protected override void UpdateValueVariable()
		{
			HmiLinkBase? linkBase = GadgetProperties.VariableProperty.Get(WrappedItem);
			m_ValueVariable = linkBase != null ? new LinkedScadaVariable(GadgetProperties.VariableProperty, linkBase) : null;
		}

		protected override StateEvaluatorBase CreateStateEvaluator()
		{
			ScadaStateEvaluator evaluator = new();

			HmiGraphicStateMapping? defaultMapping = LocalStateMappings?.GetDefaultStateMapping();
			if (defaultMapping != null)
			{
				evaluator.DefaultState = defaultMapping.GetStateId(VariableTypeSnapshot);
			}

			return evaluator;
		}

		protected override IOnEventVariableAction CreateSwitchToNextStateAction(HmiGraphicStateMapping mapping)
		{
			HmiGraphicStateMappings? stateMappings = LocalStateMappings;
			if (stateMappings != null)
			{
				// Unknown-value mappings are left out, so the cycle never steps onto them.
				List<HmiGraphicStateMapping> mappingPanels =
					stateMappings.Where(m => !m.IsUnknownValue).ToList();

				int curIndex = mappingPanels.IndexOf(mapping);

				// A mapping missing from the filtered list, such as an unknown-value one, produces
				// no action.
				if (curIndex != -1)
				{
					// Wrap-around example: with mappings A, B, C and the current one C, curIndex
					// is 2. ElementAtOrDefault(3) is null, so the next mapping becomes A.
					HmiGraphicStateMapping? nextMapping = mappingPanels.ElementAtOrDefault(curIndex + 1);
					if (nextMapping == null)
					{
						nextMapping = mappingPanels.FirstOrDefault();
					}

					if (nextMapping != null)
					{
						switch (nextMapping.MappingType)
						{
							case StateMappingType.Mask:
								return new ScadaSetValueAction()
								{
									Value = string.IsNullOrWhiteSpace(nextMapping.Text) ? nextMapping.GetStateId(VariableTypeSnapshot) : nextMapping.Text,
									Event = "onLeftDown"
								};
							case StateMappingType.Value:
								return new ScadaSetValueAction()
								{
									Value = string.IsNullOrWhiteSpace(nextMapping.Text) ? nextMapping.GetStateId(VariableTypeSnapshot) : nextMapping.Text,
									Event = "onLeftDown"
								};
							// Mapping types other than Mask and Value produce no action.
							default:
								return null;
						}
					}
				}
			}
			return null;
		}

		public override HmiElement GetHmiData()
		{
			HmiElement data = base.GetHmiData();
			if (m_ValueVariable is LinkedScadaVariable scadaVariable)
			{
				foreach (IOnEventVariableAction stateChangeAction in m_StateChangeActions)
				{
					stateChangeAction.VariableReference = scadaVariable.CreateDpUri();
				}

				// The evaluator reads the "ActiveStates" property, while every action writes the
				// datapoint URI.
				m_Part_StateEvaluator.VariableReference = scadaVariable.CreatePropertyUri("ActiveStates");
			}
			return data;
		}

		#endregion
	}
}
