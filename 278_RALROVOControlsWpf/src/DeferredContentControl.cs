/*
 * A ContentControl whose Content is filled later. Setting DeferredContent queues the control in
 * DeferredControlsPool, and the pool's call to Update copies the value into Content.
 * IDeferredControl.Visibility maps to the control's own Visibility, so the pool can hide the
 * control while it waits.
 */
using System.Windows;
using System.Windows.Controls;

namespace RALROVO.Controls.Wpf
{
	public class DeferredContentControl : ContentControl, IDeferredControl
	{
		public static readonly DependencyProperty DeferredContentProperty =
			DependencyProperty.Register("DeferredContent", typeof(object), typeof(DeferredContentControl),
				new UIPropertyMetadata(null, (d, e) =>
				{
					var nw = d as IDeferredControl;

					if (e.NewValue == e.OldValue)
						DeferredControlsPool.Remove(nw);
					else
						DeferredControlsPool.Add(nw);
				}));

		public object DeferredContent
		{
			get { return GetValue(DeferredContentProperty); }
			set { SetValue(DeferredContentProperty, value); }
		}

		public void Update()
		{
			Content = DeferredContent;
		}

		#region IDeferredControl Implementation

		Visibility IDeferredControl.Visibility
		{
			get { return Visibility; }
			set { Visibility = value; }
		}

		#endregion
	}
}
