/*
 * Attached property EnabledForZooming that, when set true on an element, hooks its MouseWheel.
 * Ctrl+wheel over an HmiEditorCanvas then scales the canvas's LayoutTransform and scrolls its
 * ScrollViewer to keep the point under the mouse in place.
 */
using System;
using System.Windows.Media;

using DP = System.Windows.DependencyProperty;
using DPO = System.Windows.DependencyPropertyChangedEventArgs;
using Input = System.Windows.Input;
using FE = System.Windows.FrameworkElement;
using FPM = System.Windows.FrameworkPropertyMetadata;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
	public class ZoomingProperties
	{
		public static readonly DP EnabledForZoomingProperty = DP.RegisterAttached("EnabledForZooming", typeof(bool), typeof(ZoomingProperties), new FPM(false, OnEnabledForZoomingChanged));
		public static bool GetEnabledForZooming(System.Windows.DependencyObject d)
		{
			return (bool)d.GetValue(EnabledForZoomingProperty);
		}
		public static void SetEnabledForZooming(System.Windows.DependencyObject d, bool value)
		{
			d.SetValue(EnabledForZoomingProperty, value);
		}
		private static void OnEnabledForZoomingChanged(System.Windows.DependencyObject d, DPO e)
		{
			FE fe = (FE)d;
			// The handler is attached or removed only when the value actually changes, so setting
			// true again does not subscribe twice.
			if ((bool)e.NewValue) fe.MouseWheel += Fe_MouseWheel;
			else fe.MouseWheel -= Fe_MouseWheel;
		}
		private static void Fe_MouseWheel(object sender, EventArgs e)
		{
			// Without Ctrl the event is left unhandled, so normal wheel scrolling proceeds.
			if ((Input.Keyboard.Modifiers & Input.ModifierKeys.Control) <= 0) return;
			Input.MouseWheelEventArgs me = (Input.MouseWheelEventArgs)e;
			var editor = sender as RALROVO.SharkPLC.IDE.HmiGraphicEditor.Controls.HmiEditorCanvas;
			if (editor != null)
			{
				// Each notch multiplies the scale by 4/3 or 3/4, so 1.0 becomes about 1.333 when
				// zooming in; the result is then clamped to 0.01 to 100, and a missing
				// ScaleTransform counts as scale 1.
				double zoom = (editor.LayoutTransform as ScaleTransform ?? new ScaleTransform()).ScaleX * (me.Delta > 0 ? 200f / 150f : 150f / 200f);
				zoom = zoom < 0.01 ? 0.01 : zoom;
				zoom = zoom > 100 ? 100 : zoom;
				me.Handled = true;
				var ep = me.GetPosition(editor);
				var mp = me.GetPosition(editor.ScrollViewer);

				var newLayout = new ScaleTransform(zoom, zoom);
				editor.LayoutTransform = newLayout;

				// Scrolling to the origin and forcing layout lets TranslatePoint report where the
				// old content point now sits. Subtracting the mouse position gives the offset that
				// puts it back under the cursor, with negatives clamped to 0.
				editor.ScrollViewer.ScrollToHorizontalOffset(0.0f);
				editor.ScrollViewer.ScrollToVerticalOffset(0.0f);
				editor.UpdateLayout();
				var rp = editor.TranslatePoint(ep, editor.ScrollViewer) - mp;

				rp.X = rp.X < 0 ? 0 : rp.X;
				rp.Y = rp.Y < 0 ? 0 : rp.Y;

				editor.ScrollViewer.ScrollToHorizontalOffset(rp.X);
				editor.ScrollViewer.ScrollToVerticalOffset(rp.Y);
			}
		}
	}
}
