/*
 * Base class for a wrapper that holds one item and its own Visibility, and raises PropertyChanged
 * when Visibility changes so that bindings refresh. Each subclass decides how Item is stored, and
 * it may use the protected m_Item field for this.
 */
using System.ComponentModel;
using System.Windows;

namespace RALROVO.Controls.Wpf
{
	public abstract class BufferredItemWrapper : IBufferredItemWrapper, INotifyPropertyChanged
	{
		#region events

		public event PropertyChangedEventHandler PropertyChanged;

		#endregion events

		#region members

		private Visibility m_Visibility;

		protected object m_Item;

		#endregion members

		public Visibility Visibility
		{
			get { return m_Visibility; }
			set
			{
				// The event is raised only on a real change, so assigning the same value again
				// sends no notification.
				if (m_Visibility != value)
				{
					m_Visibility = value;
					RaisePropertyChanged("Visibility");
				}
			}
		}

		public abstract object Item { get; set; }

		#region methods

		protected void RaisePropertyChanged(string name)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(name));
		}

		#endregion methods
	}
}
