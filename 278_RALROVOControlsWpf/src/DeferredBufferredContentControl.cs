/*
 * Shows a value later, through one reusable wrapper. Setting DeferredContent queues the control in
 * DeferredControlsPool, and the pool later calls Update. The first Update creates a single
 * WrappedItemType instance and makes it Content. Later calls reuse that instance: they pass the
 * value into its Item and show it, or hide it when the value is null.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace RALROVO.Controls.Wpf
{
	public class DeferredBufferredContentControl : ContentControl, IDeferredControl
	{
		public static readonly DependencyProperty DeferredBufferredContentProperty =
			DependencyProperty.Register("DeferredContent", typeof(object), typeof(DeferredBufferredContentControl),
				new UIPropertyMetadata(null,
					(d, e) =>
					{
						var nw = d as IDeferredControl;

						// If the new value is the same reference as the old one, the control is
						// dropped from the pending set. Any other value queues it for a later
						// Update.
						if (e.NewValue == e.OldValue)
							DeferredControlsPool.Remove(nw);
						else
							DeferredControlsPool.Add(nw);
					}));

		private IBufferredItemWrapper m_WrappedContent;
		private Type m_WrappedItemType;

		public object DeferredContent
		{
			get { return GetValue(DeferredBufferredContentProperty); }
			set { SetValue(DeferredBufferredContentProperty, value); }
		}

		public Type WrappedItemType
		{
			get { return m_WrappedItemType; }
			set { m_WrappedItemType = value; }
		}

		public void Update()
		{
			// WrappedItemType must be set before the pool calls Update. Otherwise Update throws at
			// this point.
			if (m_WrappedItemType == null)
			{
				throw new ArgumentNullException("WrappedItemType has to be defined!");
			}

			if (m_WrappedContent == null)
			{
				// The wrapper is built once, through the type's public parameterless constructor,
				// and is then kept for later updates.
				m_WrappedContent = (IBufferredItemWrapper)Activator.CreateInstance(WrappedItemType);

				if (m_WrappedContent == null && m_WrappedContent == null)
				{
					throw new ArgumentNullException("WrappedItemType has to implement IBufferredItemWrapper!");
				}

				Content = m_WrappedContent;
			}

			// A null value collapses the existing wrapper instead of discarding it, so a later
			// non-null value can reuse it.
			if (DeferredContent == null)
			{
				m_WrappedContent.Visibility = Visibility.Collapsed;
			}
			else
			{
				// Item is assigned before Visibility, so the wrapper is shown only after it
				// already holds the new value.
				m_WrappedContent.Item = DeferredContent;
				m_WrappedContent.Visibility = Visibility.Visible;
			}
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
