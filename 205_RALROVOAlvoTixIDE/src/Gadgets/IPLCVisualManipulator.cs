/*
 * Go action object that can keep a fixed screen size and handles view property changes.
 */
using System.ComponentModel;
using Northwoods.Go;

namespace RALROVO.AlvoTix.IDE.Gadgets
{
	public interface IPLCVisualManipulator : IGoActionObject
	{
		bool FixedSizeToScreen
		{ get; set; }

		void ViewPropertyChangedHandler(object sender, PropertyChangedEventArgs e);
	}
}
