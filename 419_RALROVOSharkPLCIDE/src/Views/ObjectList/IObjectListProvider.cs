using System.Windows.Controls;
using RALROVO.ApplicationModel;
using RALROVO.Core.Collections;

namespace RALROVO.SharkPLC.IDE.Views.ObjectList
{
	/// <summary>
	/// Source of items and columns for the object list grid.
	/// </summary>
	public interface IObjectListProvider :
		IChild<object>, IActivable, IFlatListView<IObjectListItemView>,
		IGuiContextProvider, IColumnProvider
	{
		/// <summary>
		/// Determines whether the grid uses multiselection.
		/// </summary>
		DataGridSelectionMode SelectionMode { get; }
		/// <summary>
		/// Determines whether this provider is supressed when not active
		/// </summary>
		bool SupressInactive { get; }
		/// <summary>
		/// Determines whether tree branches are shown
		/// </summary>
		bool ShowTreeBranches { get; }
		/// <summary>
		/// If set, then it contains collecion of all items, that provider wants to know about.
		/// This means, that hierarchical collapsing of those those items will be disabled.
		/// Actually used for code unit editor, with the editor item and select variable dialog
		/// </summary>
	    IObservableList<IObjectListItemView> LastChildDetectionCollection { get; }
	}

	/// <summary>
	/// Lookup keys of the object list provider and its items.
	/// </summary>
	public static class ObjectListLookup
	{
		public const string ObjectListProvider = "IObjectListProvider";
		public const string ObjectListItem = "IObjectListItemView";
	}
}
