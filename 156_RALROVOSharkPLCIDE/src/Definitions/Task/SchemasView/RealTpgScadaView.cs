/*
 * Specializes a gadget view so that its bound variable is treated as a SCADA link. UpdateVariables
 * rebuilds the linked variables from the gadget's variable property. GetHmiData then points the
 * text evaluator and the set-value action at properties of that SCADA binding, so it depends on
 * the binding that UpdateVariables built.
 */
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions.Task.SchemasView
{
	public class RealTpgScadaView : RealTpgGadgetView
	{
		public RealTpgScadaView(GadgetBase gadget, object parent)
			: base(gadget, parent)
		{ }

		protected override void UpdateVariables()
		{
			// All five links are cleared first, so a gadget with no variable path ends with every
			// one of them null.
			m_TpgValueVariable = null;
			m_OutVariable = null;
			m_ExceptionsVariable = null;
			m_DefaultValueVariable = null;
			m_TpgVariable = null;

			HmiLinkBase varPath = GadgetProperties.VariableProperty.Get(this.WrappedItem);
			if (varPath is not null)
			{
				m_TpgVariable = new LinkedScadaVariable(GadgetProperties.VariableProperty, varPath, false);
				m_TpgValueVariable = HmiExportConstants.CreateTpgValueVariableLinks(varPath)
					.Select(l => new LinkedVariable(GadgetProperties.TpgValueLinkProperty, $"tpgValue_{l.PathPreview}", l, true)).ToArray();

				var path = HmiExportConstants.CreateTpgExceptionsVariablePath(varPath);
				// The exceptions link is optional: if no path is derived it stays null, while the
				// other links are still built.
				if (path is not null) m_ExceptionsVariable = new LinkedVariable(GadgetProperties.TpgExceptionsLinkProperty, $"exceptions_{path.PathPreview}", path, true);
				m_OutVariable = HmiExportConstants.CreateTpgOutVariableLinks(varPath)
					.Select(l => new LinkedVariable(GadgetProperties.TpgOutputLinkProperty, $"out_{l.PathPreview}", l, true)).ToArray();
				m_DefaultValueVariable = HmiExportConstants.CreateTpgDefaultValueVariableLinks(varPath)
					.Select(l => new LinkedVariable(GadgetProperties.TpgDefaultValueLinkProperty, $"defaultValue_{l.PathPreview}", l, true)).ToArray();

				// Every linked variable except the main variable property gets placeholder offset
				// data.
				foreach (var lv in base.LinkedVariables)
				{
					if (lv.Property != GadgetProperties.VariableProperty)
						lv.OffsetData = HmiOffsetData.Placeholder;
				}
			}
		}

		public override HmiElement GetHmiData()
		{
			HmiElement e = base.GetHmiData();
			// This applies only when UpdateVariables created a SCADA binding; otherwise the base
			// references stay unchanged.
			if (m_TpgVariable is LinkedScadaVariable scadaBind)
			{
				m_Part_TextValueEvaluator.VariableReference = scadaBind.CreatePropertyUri("Output");
				m_Part_SetValueAction.SchedulesVarRef = scadaBind.CreatePropertyUri("Source");
				m_Part_SetValueAction.ExceptionsVarRef = scadaBind.CreatePropertyUri("Source");
				m_Part_SetValueAction.DefaultVarRef = scadaBind.CreatePropertyUri("DefaultValue");
			}
			return e;
		}
	}
}
