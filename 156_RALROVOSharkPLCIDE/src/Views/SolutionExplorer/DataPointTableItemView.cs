using System.Linq;

using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.AppCore.Texts;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.DpTableTemplateModel;
using RALROVO.SharkPLC.IDE.Views.SolutionTree;

namespace RALROVO.SharkPLC.IDE.Views.SolutionExplorer;

/// <summary>
/// View for a dp table item in the solution explorer
/// </summary>
public class DataPointTableItemView : SolutionItemView
{
	/// <summary>
	/// Default view key
	/// </summary>
	public const string DefaultViewKey = "HMI_TEMPLATE_ITEM_VIEW";

	/// <summary>
	/// Initializes a new instance
	/// </summary>
	public DataPointTableItemView(Item item)
		: base(item)
	{
	}

	/// <summary>
	/// Gets template from wrapped item's document
	/// </summary>
	private DpTableTemplate? Template => WrappedItem.GetDocument() as DpTableTemplate;

	/// <inheritdoc />
	public override string NamePostfix => Template is { } template ? template.Postfix : base.NamePostfix;

	#region Commands
	/// <inheritdoc />
	public override bool CanPaste(IRalrovoSerializable o)
	{
		// Disable commands with exception of copy and export if design mode is not active
		if (!EditingModes.Default.IsCurrent())
		{
			// Outside design mode pasting is refused, whatever the base class would allow.
			return false;
		}

		// In design mode the base class decides.
		return base.CanPaste(o);
	}

	/// <inheritdoc />
	public override bool CanDelete()
	{
		// Disable commands with exception of copy and export if design mode is not active
		if (!EditingModes.Default.IsCurrent())
		{
			// Outside design mode deleting is refused, whatever the base class would allow.
			return false;
		}

		return base.CanDelete();
	}

	/// <inheritdoc/>
	public override bool CanCopy()
	{
		// Disable commands with exception of copy and export if design mode is not active
		if (!EditingModes.Default.IsCurrent())
		{
			// Copying stays available outside design mode, unlike paste and delete.
			return base.CanCopy();
		}

		return base.CanCopy();
	}

	/// <inheritdoc/>
	public override IRalrovoSerializable Copy()
	{
		return base.Copy();
	}
	#endregion
}
