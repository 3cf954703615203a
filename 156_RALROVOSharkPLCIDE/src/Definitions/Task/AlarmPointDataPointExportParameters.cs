/*
 * Builds the linked variables exported for an alarm-point data point table entry. Init reads the
 * gadget's variable link and, when it is an HmiLinkBase, wraps it and a state-variable path
 * derived from it as ScadaLinkedVariable objects. LinkedVariables then yields them in that order.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.DpTableTemplateModel;
using System.Collections.Generic;
using System.Threading.Tasks;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;

namespace RALROVO.SharkPLC.IDE.Definitions.Task
{
    public class AlarmPointDataPointExportParameters : DataPointExportParameters
    {
        ScadaLinkedVariable m_Variable;
        ScadaLinkedVariable m_StateVariable;

        public AlarmPointDataPointExportParameters(DpTableItem item, DpTableGadget gadget) : base(item, gadget)
        {

        }

        /// <summary>
        /// Clears both fields first so a repeated Init never keeps variables from an earlier link.
        /// No link, or a link of another type, leaves both null and LinkedVariables empty.
        /// </summary>
        protected override void Init()
        {
            m_Variable = null;
            m_StateVariable = null;
            var variableLink = DpTableGadgetProperties.VariableLinkProperty.Get(DpTableGadget);
            System.Diagnostics.Debug.Assert(variableLink == null || variableLink as HmiLinkBase != null);
            if (variableLink is HmiLinkBase variableLinkBase)
            {
                m_Variable = new ScadaLinkedVariable(DpTableGadgetProperties.VariableLinkProperty, variableLinkBase, true);
                // The state variable exists only alongside the main one, and it is skipped when no
                // state path can be derived from the link.
                var stateVariableLinkBase = HmiExportConstants.CreateAlarmPointStateVariablePath(variableLinkBase);
                if (stateVariableLinkBase != null)
                   m_StateVariable = new ScadaLinkedVariable(DpTableGadgetProperties.AlarmPointStateLinkProperty, stateVariableLinkBase, false);
            }
        }

        public override IEnumerable<ScadaLinkedVariable> LinkedVariables
        { 
            get 
            {
                if (m_Variable != null)
                    yield return m_Variable;

                if (m_StateVariable != null)
                    yield return m_StateVariable;
            } 
        }
    }
}
