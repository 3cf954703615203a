using System.Windows;

namespace RALROVO.Diagrams.Wpf
{
	/// <summary>
	/// Defines the <see cref="IElementFactory" />'s interface methods.
	/// </summary>
	public interface IElementFactory
	{
		/// <summary>
		/// Defines the <see cref="IElementFactory" />'s GetUI method.
		/// </summary>
		/// <returns>returns an UIElement</returns>
		FrameworkElement GetUI();
	}
}
