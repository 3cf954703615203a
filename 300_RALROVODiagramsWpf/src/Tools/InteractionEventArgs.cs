/*
 * Routed event data that carries a point together with a root element and a base element, all
 * fixed at construction.
 */
using System.Windows;

namespace RALROVO.Diagrams.Wpf.Tools
{
	public class InteractionEventArgs : RoutedEventArgs
	{
		public readonly Point Point;
		public readonly DependencyObject RootElement;
		public readonly DependencyObject BaseElement;

		public InteractionEventArgs(DependencyObject root, DependencyObject baseo, Point point)
		{
			this.RootElement = root;
			this.BaseElement = baseo;
			this.Point = point;
		}

	}
}
