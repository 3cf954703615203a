/*
 * Adapts the digital setter combo gadget view to a SCADA-linked variable. It wraps the gadget's
 * link in a LinkedScadaVariable. It builds a single evaluator whose default state is the default
 * mapping's state id. Each Mask or Value state becomes a left-button-down write of the mapping
 * text or state id. GetHmiData retargets the actions to the datapoint URI and the evaluator to
 * "ActiveStates".
 */
using System;
using System.Windows;
using RALROVO.NetCore.JalmeDor.RT2Com;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.Compiler.STLib;

namespace RALROVO.SharkPLC.IDE.Definitions.Task.SchemasView
{
	public class DigitalSetterComboScadaView: Views.HmiGraphicEditor.DigitalSetterComboGadgetView
	{
		#region Constructors

		public DigitalSetterComboScadaView(Definitions.HmiGraphicEditor.GadgetBase gadget, object parent) :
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
			// An evaluator is returned even without mappings or a default mapping; its
			// DefaultState is then simply not assigned.
			ScadaStateEvaluator evaluator = new();

			HmiGraphicStateMapping? defaultMapping = LocalStateMappings?.GetDefaultStateMapping();
			if (defaultMapping != null)
			{
				evaluator.DefaultState = defaultMapping.GetStateId(VariableTypeSnapshot);
			}

			return evaluator;
		}

		protected override IOnEventVariableAction CreateStateChangeAction(Tuple<HmiGraphicStateMapping, LayoutPanel> state)
		{
			// Both a null tuple and a tuple without a mapping produce no action.
			if (state?.Item1 == null)
			{
				return null;
			}

			switch (state.Item1.MappingType)
			{
				case StateMappingType.Mask:
					return new ScadaSetValueAction()
					{
						Value = string.IsNullOrWhiteSpace(state.Item1.Text) ? state.Item1.GetStateId(VariableTypeSnapshot) : state.Item1.Text,
						Event = "onLeftDown"
					};
				case StateMappingType.Value:
					return new ScadaSetValueAction()
					{
						Value = string.IsNullOrWhiteSpace(state.Item1.Text) ? state.Item1.GetStateId(VariableTypeSnapshot) : state.Item1.Text,
						Event = "onLeftDown"
					};
				default:
					return null;
			}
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

				// This view has one evaluator part rather than a list, so only that part is
				// pointed at "ActiveStates".
				m_Part_StateEvaluator.VariableReference = scadaVariable.CreatePropertyUri("ActiveStates");
			}
			return data;
		}

		#endregion
	}
}
