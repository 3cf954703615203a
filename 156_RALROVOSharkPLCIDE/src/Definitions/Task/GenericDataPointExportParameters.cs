/*
 * Wraps a gadget's single variable link as one ScadaLinkedVariable whose write flag comes from the
 * constructor argument. LinkedVariables yields that variable, or nothing when the gadget has no
 * HmiLinkBase link.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Projects.Document;
using RALROVO.Core.Threading;
using RALROVO.SharkPLC.IDE.Definitions.DpTableTemplateModel;
using System.Collections.Generic;
using System.Diagnostics;

namespace RALROVO.SharkPLC.IDE.Definitions.Task;

public class GenericDataPointExportParameters : DataPointExportParameters
{
	private ScadaLinkedVariable m_Variable;

	private bool m_IsWrite;

	public override IEnumerable<ScadaLinkedVariable> LinkedVariables
	{
		get
		{
			if (m_Variable != null)
			{
				yield return m_Variable;
			}
		}
	}

	public GenericDataPointExportParameters(DpTableItem item, DpTableGadget gadget, bool isWrite)
		: base(item, gadget)
	{
		// The base constructor has already run Init while m_IsWrite was still false, so the
		// variable was built read-only and its flag is set to the real value here.
		m_IsWrite = isWrite;
		if (m_Variable != null)
		{
			m_Variable.IsWrite = isWrite;
		}
	}

	protected override void Init()
	{
		m_Variable = null;
		IHmiLinkBase hmiLinkBase = DpTableGadgetProperties.VariableLinkProperty.Get(base.DpTableGadget);
		Debug.Assert(hmiLinkBase == null || hmiLinkBase is HmiLinkBase);
		HmiLinkBase link = hmiLinkBase as HmiLinkBase;
		if (link != null)
		{
			m_Variable = new ScadaLinkedVariable(DpTableGadgetProperties.VariableLinkProperty, link, m_IsWrite);
		}
	}
}
