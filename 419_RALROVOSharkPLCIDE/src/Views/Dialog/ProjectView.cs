/*
 * Presents a solution Item as a selectable row in the reference chooser, showing its name and its
 * kind. Each row owns a lookup holding a ModuleReference to the item's name. Selecting the row
 * attaches that lookup to the enclosing ChooseReferenceDialog's lookup, and deselecting detaches
 * it, so the dialog sees the references of the selected rows.
 */
using System;

using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View;

using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;

using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
	public class ProjectView
		: ModelViewModel<Item>, ISelectable, IChild<object>
	{
		private LookupBase m_Lookup;

		public string Name
		{
			get
			{
				return WrappedItem.GetName();
			}
		}

		public string Type
		{
			get
			{
				// Only ProjectKind.Executable is reported as "executable"; every other kind is
				// reported as "library".
				return ProjectProperties.ProjectKind.Get(WrappedItem) != ProjectKind.Executable ? "library" : "executable";
			}
		}

		public ProjectView(Item item)
			: base(string.Empty, item)
		{
			ParentInfo = new ParentInfo();
			m_Lookup = GlobalContext.LookupManager.GetLookup(this, true);
			m_Lookup.SetValue(nameof(ISelectable), new ModuleReference { ModuleRef = item.GetName() });
		}

		protected override void OnSelected()
		{
			GlobalContext.LookupManager.GetLookup(GetPredecessor<ChooseReferenceDialog>(), true).AddChild(m_Lookup);
		}

		protected override void OnDeselected()
		{
			GlobalContext.LookupManager.GetLookup(GetPredecessor<ChooseReferenceDialog>(), true).RemoveChild(m_Lookup);
		}

		public IParentInfo<object> ParentInfo
		{
			get;
			private set;
		}
	}
}
