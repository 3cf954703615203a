/*
 * Holds two WPF helpers. The first is the InvokeOnKeyboardFocusLost attached property, which runs
 * a RoutedCommand on an element once keyboard focus has left the element and all of its
 * descendants. The second is CanvasAdornerLayer, an element that draws every ICanvasAdorner in its
 * Adorners sequence during its own render pass.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.TextFormatting;
using System.Windows.Media;

namespace RALROVO.Controls.Wpf
{
	using RALROVO.Controls.Wpf;

	public static class InvokeOnKeyboardFocusLost
	{
		public static System.Windows.Input.RoutedCommand GetCommand( DependencyObject obj)
		{
			return (System.Windows.Input.RoutedCommand)obj.GetValue( CommandProperty);
		}

		public static void SetCommand( DependencyObject obj, System.Windows.Input.RoutedCommand value)
		{
			obj.SetValue( CommandProperty, value);
		}

		private static void OnChanged( DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var uiElement = d as UIElement;
			if (uiElement == null)
				return;

			// The handler is removed before it is added, so setting the property again never
			// attaches it twice; setting it to null only detaches it.
			uiElement.IsKeyboardFocusWithinChanged -= InvokeIfLost;
			if (e.NewValue != null)
					uiElement.IsKeyboardFocusWithinChanged += InvokeIfLost;
		}

		// See https://connect.microsoft.com/VisualStudio/feedback/details/524001/wpf-isfocused-property-inconsistent-with-isfocusable
		private static void InvokeIfLost( object sender, DependencyPropertyChangedEventArgs e)
		{
			var uiElement = sender as UIElement;
			// The event fires both when focus enters and when it leaves, and this check keeps only
			// the loss. Moving focus between children does not raise the event, because focus
			// stays within the element.
			if (uiElement == null || uiElement.IsKeyboardFocusWithin)
				return;

			var routedCommand = GetCommand( uiElement);

			// The command is routed from the element itself, with a null parameter, and runs only
			// if CanExecute allows it.
			if( routedCommand.CanExecute( null, uiElement))
				routedCommand.Execute( null, uiElement);
		}

		public static readonly DependencyProperty CommandProperty
			= DependencyProperty.RegisterAttached("Command", typeof(System.Windows.Input.RoutedCommand),
				typeof(InvokeOnKeyboardFocusLost),
				new PropertyMetadata(null, new PropertyChangedCallback(OnChanged)));
	}


	public sealed class CanvasAdornerLayer : FrameworkElement
	{
		public static readonly DependencyProperty AdornersProperty;

		static CanvasAdornerLayer()
		{
			// AffectsRender makes a new Adorners value trigger a fresh OnRender pass.
			AdornersProperty = DependencyProperty.Register(
				 "Adorners", typeof(IEnumerable<ICanvasAdorner>),
				 typeof(CanvasAdornerLayer),
				 new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
		}

		public IEnumerable<ICanvasAdorner> Adorners
		{
			get { return (IEnumerable<ICanvasAdorner>)GetValue(AdornersProperty); }
			set { SetValue(AdornersProperty, value); }
		}

		protected override void OnRender(DrawingContext dc)
		{
			base.OnRender(dc);
			if (Adorners == null)
				return;
			// Adorners are drawn in enumeration order, so later items paint over earlier ones.
			foreach (var item in Adorners)
				item.Render(dc);
		}			
	}

}
