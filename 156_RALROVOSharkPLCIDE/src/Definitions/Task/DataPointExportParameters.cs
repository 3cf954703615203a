/*
 * Base for the per-gadget export parameters. The constructor stores the table item and gadget and
 * then calls the subclass's Init, which builds the variables that LinkedVariables exposes and
 * GetVariableForProperty searches.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Projects.Document;
using RALROVO.SharkPLC.IDE.Definitions.DpTableTemplateModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions.Task;

public abstract class DataPointExportParameters
{
	public DpTableGadget DpTableGadget { get; private set; }

	public DpTableItem DpTableItem { get; private set; }

	public abstract IEnumerable<ScadaLinkedVariable> LinkedVariables { get; }

	public ScadaTypeDescription ScadaTypeDescription { get; set; }

	public Item OriginDevice { get; set; }

	public DataPointExportParameters(DpTableItem item, DpTableGadget gadget)
	{
		DpTableItem = item;
		DpTableGadget = gadget;
		// Init runs before any subclass constructor body, so it can use DpTableGadget but not
		// fields a subclass sets in its own constructor.
		Init();
	}

	protected abstract void Init();

	public virtual void CommitVariables()
	{
	}

	public virtual ScadaLinkedVariable GetVariableForProperty(PropertyDefinitionBase property)
	{
		// Returns the first linked variable whose Property equals the given one, or null when none
		// does.
		return LinkedVariables.FirstOrDefault((ScadaLinkedVariable linkedVariable) => object.Equals(property, linkedVariable.Property));
	}
}
