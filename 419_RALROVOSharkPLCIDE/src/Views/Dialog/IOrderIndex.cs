using System;
using System.Windows.Controls;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
	/// <summary>
	/// Interface for LayerPreference listview sorting.
	/// </summary>
	public interface IOrderIndex
	{
		/// <summary>
		/// Return Index of item.
		/// </summary>
		int OrderIndex { get; set; }
	}
}
