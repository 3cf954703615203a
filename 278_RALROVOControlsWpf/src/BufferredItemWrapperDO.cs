/*
 * Gives the same wrapper contract as BufferredItemWrapper, but on a DependencyObject. Visibility
 * is a dependency property that defaults to Visible, so change notification comes from the
 * property system and not from an event.
 */
using System.Windows;

namespace RALROVO.Controls.Wpf
{
	public abstract class BufferredItemWrapperDO : DependencyObject, IBufferredItemWrapper
	{
		protected object m_Item;

		public static readonly DependencyProperty VisibilityProperty =
			DependencyProperty.Register("Visibility", typeof(Visibility), typeof(BufferredItemWrapperDO),
				new UIPropertyMetadata(Visibility.Visible));

		public abstract object Item { get; set; }

		public Visibility Visibility
		{
			get { return (Visibility)GetValue(VisibilityProperty); }
			set { SetValue(VisibilityProperty, value); }
		}
	}
}
