/*
 * A TextBlock whose Text is assigned later. DeferredControlsPool calls Update, which copies
 * DeferredText into Text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace RALROVO.Controls.Wpf
{
	public class DeferredTextBlock : TextBlock, IDeferredControl
	{
		public static readonly DependencyProperty DeferredTextProperty =
			DependencyProperty.Register("DeferredText", typeof(string), typeof(DeferredTextBlock),
				new UIPropertyMetadata(string.Empty, (d, e) =>
				{
					DeferredTextBlock ctrl = d as DeferredTextBlock;

					// If the new text already matches the shown Text, the control leaves the
					// pending set. It is then made visible at Render priority, which undoes the
					// hide that Add may already have applied. Otherwise the control is queued.
					if ((string)e.NewValue == ctrl.Text)
					{
						DeferredControlsPool.Remove(ctrl);

						Dispatcher.CurrentDispatcher.BeginInvoke(new System.Action(() =>
						{
							if (ctrl.Visibility != Visibility.Visible)
								ctrl.SetCurrentValue(DeferredContentControl.VisibilityProperty, Visibility.Visible);

						}), DispatcherPriority.Render);
					}
					else
						DeferredControlsPool.Add(ctrl);
				}));

		public string DeferredText
		{
			get { return (string)GetValue(DeferredTextProperty); }
			set { SetValue(DeferredTextProperty, value); }
		}

		#region IDeferredControl Implementation

		Visibility IDeferredControl.Visibility
		{
			get { return Visibility; }
			set { Visibility = value; }
		}

		public void Update()
		{
			Text = DeferredText;
		}

		#endregion
	}
}
