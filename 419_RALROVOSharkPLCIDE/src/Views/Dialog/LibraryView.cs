/*
 * Presents a Library as a selectable row in the reference chooser, showing its module name,
 * version text and file path. Each row owns a lookup holding a ModuleReference to the library's
 * module name. Selecting the row attaches that lookup as a child of the enclosing
 * ChooseReferenceDialog's lookup, and deselecting detaches it, so the dialog sees the references
 * of the selected rows.
 */
using System;
using System.IO;

using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View;

using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;

using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
	public class LibraryView
		: ModelViewModel<Library>, ISelectable, IChild<object>
	{
		private LookupBase m_Lookup;

		public string Name
		{
			get
			{
				return WrappedItem.ModuleName;
			}
		}

		public string Version
		{
			get
			{
				return WrappedItem.Version.ToString();
			}
		}

		public FileInfo Path
		{
			get
			{
				return WrappedItem.Path;
			}
		}

		public LibraryView(Library item)
			: base(string.Empty, item)
		{
			ParentInfo = new ParentInfo();
			// The true argument lets GetLookup create this row's own lookup, which OnSelected and
			// OnDeselected add to and remove from the dialog.
			m_Lookup = GlobalContext.LookupManager.GetLookup(this, true);
			m_Lookup.SetValue(nameof(ISelectable), new ModuleReference { ModuleRef = item.ModuleName });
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
