/*
 * Collects the export variables of an alarm-status data-point gadget. Init runs from the base
 * constructor and reads the gadget's main variable link. Only when that link is an HmiLinkBase
 * does it also read the alarm-status, acknowledge and reset links. Each link found becomes a
 * writable ScadaLinkedVariable in its own field, and LinkedVariables yields the non-null ones.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Threading;
using RALROVO.SharkPLC.IDE.Definitions.DpTableTemplateModel;
using System.Collections.Generic;
using System.Diagnostics;

namespace RALROVO.SharkPLC.IDE.Definitions.Task;

public class AlarmStatusDataPointExportParameters : DataPointExportParameters
{
	private ScadaLinkedVariable m_Variable;

	private ScadaLinkedVariable m_AlarmStatusVariable;

	private ScadaLinkedVariable m_AcknowledgeVariable;

	private ScadaLinkedVariable m_ResetVariable;

	/// <summary>
	/// Yields main, alarm-status, acknowledge and reset in that order and skips any that are null,
	/// so with no main link the sequence is empty.
	/// </summary>
	public override IEnumerable<ScadaLinkedVariable> LinkedVariables
	{
		get
		{
			if (m_Variable != null)
			{
				yield return m_Variable;
			}
			if (m_AlarmStatusVariable != null)
			{
				yield return m_AlarmStatusVariable;
			}
			if (m_AcknowledgeVariable != null)
			{
				yield return m_AcknowledgeVariable;
			}
			if (m_ResetVariable != null)
			{
				yield return m_ResetVariable;
			}
		}
	}

	public AlarmStatusDataPointExportParameters(DpTableItem item, DpTableGadget gadget)
		: base(item, gadget)
	{
	}

	protected override void Init()
	{
		// Every field starts null, so any link missing below leaves its variable null and out of
		// LinkedVariables.
		m_Variable = null;
		m_AlarmStatusVariable = null;
		m_AcknowledgeVariable = null;
		m_ResetVariable = null;
		IHmiLinkBase hmiLinkBase = DpTableGadgetProperties.VariableLinkProperty.Get(base.DpTableGadget);
		Debug.Assert(hmiLinkBase == null || hmiLinkBase is HmiLinkBase);
		HmiLinkBase hmiLinkBase2 = hmiLinkBase as HmiLinkBase;
		// The three secondary links are read only inside this branch, so a gadget without an
		// HmiLinkBase main link exports nothing even if they are set.
		if (hmiLinkBase2 != null)
		{
			m_Variable = new ScadaLinkedVariable(DpTableGadgetProperties.VariableLinkProperty, hmiLinkBase2, isWrite: true);
			// The as-cast gives null for an unset link or one of another IHmiLinkBase type, and
			// that variable is then skipped.
			HmiLinkBase hmiLinkBase3 = DpTableGadgetProperties.AlarmStatusVariableLinkProperty.Get(base.DpTableGadget) as HmiLinkBase;
			if (hmiLinkBase3 != null)
			{
				m_AlarmStatusVariable = new ScadaLinkedVariable(DpTableGadgetProperties.AlarmStatusVariableLinkProperty, hmiLinkBase3, isWrite: true);
			}
			HmiLinkBase hmiLinkBase4 = DpTableGadgetProperties.AcknowledgeVariableLinkProperty.Get(base.DpTableGadget) as HmiLinkBase;
			if (hmiLinkBase4 != null)
			{
				m_AcknowledgeVariable = new ScadaLinkedVariable(DpTableGadgetProperties.AcknowledgeVariableLinkProperty, hmiLinkBase4, isWrite: true);
			}
			HmiLinkBase hmiLinkBase5 = DpTableGadgetProperties.ResetVariableLinkProperty.Get(base.DpTableGadget) as HmiLinkBase;
			if (hmiLinkBase5 != null)
			{
				m_ResetVariable = new ScadaLinkedVariable(DpTableGadgetProperties.ResetVariableLinkProperty, hmiLinkBase5, isWrite: true);
			}
		}
	}
}
