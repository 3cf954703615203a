using System.Windows;

namespace RALROVO.Diagrams.Wpf
{
	/// <summary>
	/// Defines the <see cref="IEventListener" />'s interface methods.
	/// </summary>
	public interface IEventListener
	{
		/// <summary>
		/// Defines the <see cref="IEventListener" />'s OnEvent method.
		/// </summary>
		/// <param name="args">RotuedEventArgs of tunneling/bubbling events</param>
		void OnEvent(RoutedEventArgs args);
	}
}
