using System.Windows;
using System.Windows.Media;

namespace RALROVO.Diagrams.Wpf
{
	/// <summary>
	/// Interface for Adorners
	/// </summary>
	public interface IAdorner
	{
		/// <summary>
		/// Gets the transform to adorned.
		/// </summary>
		/// <value>The transform to adorned.</value>
		/// <returns>Transformation</returns>
        Transform TransformToAdorned { get; }

		/// <summary>
		/// Gets or sets the adorned element.
		/// </summary>
		/// <value>The adorned element.</value>
		/// <returns>Adorned element</returns>
        FrameworkElement AdornedElement { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether whole instance of class visible.
		/// </summary>
		/// <value><c>true</c> if visibility is enabled; otherwise, <c>false</c>.</value>
		/// <returns>Specifies visibility switch</returns>
		bool Visibility { get; set; }
	}
}
