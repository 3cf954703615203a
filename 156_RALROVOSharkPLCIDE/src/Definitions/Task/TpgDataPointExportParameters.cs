/*
 * Collects a tpg gadget's variables for export: the main link, read-only, plus writable value,
 * exceptions and default-value variables derived from it through HmiExportConstants. The value and
 * default-value sets start as several candidates each, named with a prefix and the link's
 * PathPreview. CommitVariables later narrows each set to the first candidate with correct offset
 * data, or drops it. LinkedVariables, and so GetVariableForProperty, see every candidate before
 * the commit and only the survivors after it.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Threading;
using RALROVO.SharkPLC.IDE.Definitions.DpTableTemplateModel;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions.Task;

public class TpgDataPointExportParameters : DataPointExportParameters
{
	private ScadaLinkedVariable m_TpgVariable;

	private ScadaLinkedVariable[] m_TpgValueVariable;

	private ScadaLinkedVariable[] m_DefaultValueVariable;

	private ScadaLinkedVariable m_ExceptionsVariable;

	/// <summary>
	/// The order is main, values, exceptions, then defaults, so GetVariableForProperty for
	/// TpgValueLinkProperty returns the first value candidate.
	/// </summary>
	public override IEnumerable<ScadaLinkedVariable> LinkedVariables
	{
		get
		{
			if (m_TpgVariable != null)
			{
				yield return m_TpgVariable;
			}
			if (m_TpgValueVariable != null)
			{
				ScadaLinkedVariable[] array = m_TpgValueVariable;
				foreach (ScadaLinkedVariable scadaLinkedVariable in array)
				{
					yield return scadaLinkedVariable;
				}
			}
			if (m_ExceptionsVariable != null)
			{
				yield return m_ExceptionsVariable;
			}
			if (m_DefaultValueVariable != null)
			{
				ScadaLinkedVariable[] array = m_DefaultValueVariable;
				foreach (ScadaLinkedVariable scadaLinkedVariable2 in array)
				{
					yield return scadaLinkedVariable2;
				}
			}
		}
	}

	public TpgDataPointExportParameters(DpTableItem item, DpTableGadget gadget)
		: base(item, gadget)
	{
	}

	protected override void Init()
	{
		m_TpgValueVariable = null;
		m_ExceptionsVariable = null;
		m_DefaultValueVariable = null;
		m_TpgVariable = null;
		IHmiLinkBase hmiLinkBase = DpTableGadgetProperties.VariableLinkProperty.Get(base.DpTableGadget);
		System.Diagnostics.Debug.Assert(hmiLinkBase == null || hmiLinkBase is HmiLinkBase);
		if (hmiLinkBase is HmiLinkBase hmiLinkBase2)
		{
			// No isWrite argument is given, so the main variable is read-only, unlike every
			// variable derived from it below.
			m_TpgVariable = new ScadaLinkedVariable(DpTableGadgetProperties.VariableLinkProperty, hmiLinkBase2);
			m_TpgValueVariable = (from l in HmiExportConstants.CreateTpgValueVariableLinks(hmiLinkBase2)
				select new ScadaLinkedVariable(DpTableGadgetProperties.TpgValueLinkProperty, $"tpgValue_{l.PathPreview}", l, isWrite: true)).ToArray();
			HmiLinkBase hmiLinkBase3 = HmiExportConstants.CreateTpgExceptionsVariablePath(hmiLinkBase2);
			// The exceptions variable is optional and exists only when a path is produced for it.
			if (hmiLinkBase3 != null)
			{
				m_ExceptionsVariable = new ScadaLinkedVariable(DpTableGadgetProperties.TpgExceptionsLinkProperty, $"exceptions_{hmiLinkBase3.PathPreview}", hmiLinkBase3, isWrite: true);
			}
			m_DefaultValueVariable = (from l in HmiExportConstants.CreateTpgDefaultValueVariableLinks(hmiLinkBase2)
				select new ScadaLinkedVariable(DpTableGadgetProperties.TpgDefaultValueLinkProperty, $"defaultValue_{l.PathPreview}", l, isWrite: true)).ToArray();
		}
	}

	public override void CommitVariables()
	{
		CommitDynamicVariable(ref m_TpgValueVariable);
		CommitDynamicVariable(ref m_DefaultValueVariable);
		base.CommitVariables();
	}

	/// <summary>
	/// Keeps the first element whose OffsetData is set and IsCorrect, and replaces the array with
	/// just that element, or with null when none qualifies. For example, candidates A (no offset
	/// data), B (correct) and C (correct) become [B]. The constructors never set OffsetData, so a
	/// set whose candidates get no offset data before this call is dropped.
	/// </summary>
	private void CommitDynamicVariable(ref ScadaLinkedVariable[] variables)
	{
		// A set that was never built, because the gadget had no main link, stays null.
		if (variables == null)
		{
			return;
		}
		ScadaLinkedVariable scadaLinkedVariable = null;
		for (int i = 0; i < variables.Length; i++)
		{
			if (variables[i].OffsetData != null && variables[i].OffsetData.IsCorrect)
			{
				scadaLinkedVariable = variables[i];
				break;
			}
		}
		if (scadaLinkedVariable == null)
		{
			variables = null;
		}
		else
		{
			variables = new ScadaLinkedVariable[1] { scadaLinkedVariable };
		}
	}
}
