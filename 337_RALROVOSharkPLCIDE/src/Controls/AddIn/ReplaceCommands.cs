using System.Windows.Input;
using ICSharpCode.AvalonEdit.Document;

namespace RALROVO.SharkPLC.IDE.Controls.AddIn
{
	/// <summary>
	/// Class containing commands of Search & Replace
	/// </summary>
	public static class ReplaceCommands
	{
		/// <summary>
		/// Show the Search & Replace panel
		/// </summary>
		public static readonly RoutedCommand Replace = new RoutedCommand("Replace", typeof(SearchAndReplacePanel), new InputGestureCollection { new KeyGesture(Key.R, ModifierKeys.Alt) });
	
		/// <summary>
		/// Replace all
		/// </summary>
		public static readonly RoutedCommand ReplaceAll = new RoutedCommand("ReplaceAll", typeof(SearchAndReplacePanel), new InputGestureCollection { new KeyGesture(Key.A, ModifierKeys.Alt) });
	}
}
