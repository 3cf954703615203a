/*
 * Groups the gestures of one tool mode into a manipulating list and a view list, and keeps a
 * reference count per gesture instance in an InstanceMapper table so that one gesture object
 * cannot serve two DiagramComponents at once. Adding or removing gestures, through the
 * CollectionChanged handler, and reassigning DiagramComponent both adjust the counts. The increase
 * and decrease helpers throw when an instance is already tied to another component. Lock makes
 * both list getters return read-only snapshots instead of the live collections.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using RALROVO.Core.Collections;
using System.Collections.Specialized;
using System.Collections;
using RALROVO.Diagrams.Wpf.Tools.GesturesBase;
using RALROVO.Diagrams.Wpf.Tools.ModalTools;
using System.Windows.Threading;


namespace RALROVO.Diagrams.Wpf.Tools
{
	public class GestureToolSet : DispatcherObject
	{
		private DiagramComponent m_DiagramComponent;
		private ObservableCollection<IGestureTool> m_ManipGestureColl;
		private ObservableCollection<IGestureTool> m_ViewGestureColl;
		private bool m_Locked;
		private ToolEnvironmentBase m_env;

		#region classes

		/// <summary>
		/// Table value for one gesture: the component it is tied to and how many list memberships
		/// point there. A gesture placed in both lists has Count 2.
		/// </summary>
		private class GestureDiagramMapping
		{
			public readonly DiagramComponent DiagramComponent;
			public int Count;

			public GestureDiagramMapping(DiagramComponent dc, int cnt)
			{
				Count = cnt;
				DiagramComponent = dc;
			}
		}

		#endregion

		#region DiagramComponent Property

		internal ToolEnvironmentBase Environment
		{
			get { return m_env; }
			// Only gestures present at the time of assignment receive the environment; gestures
			// added afterwards keep whatever Environment they already had.
			set
			{
				m_env = value;

				foreach (IGestureTool gest in ManipulatingGestures)
				{
					gest.Environment = value;
				}

				foreach (IGestureTool gest in ViewGestures)
				{
					gest.Environment = value;
				}
			}
		}

		internal DiagramComponent DiagramComponent
		{
			get
			{
				return m_DiagramComponent;
			}
			set
			{
				// Counts move from the old component to the new one only on a real change.
				// Assigning the same component again leaves the table untouched.
				if (DiagramComponent != value)
				{
					UpdateInstanceMapper(DiagramComponent, value);
					m_DiagramComponent = value;
				}
			}
		}

		#endregion

		#region Manipulation Gestures Property

		public IList<IGestureTool> ManipulatingGestures
		{
			get
			{
				// While locked, callers get a read-only copy: Add on it throws
				// NotSupportedException, and later changes to the set are not reflected in it.
				if (Locked)
				{
					return new System.Collections.Generic.List<IGestureTool>(m_ManipGestureColl).AsReadOnly();
				}

				return m_ManipGestureColl;
			}
		}

		#endregion

		#region Locked Property

		public bool Locked
		{
			get { return m_Locked; }
		}

		#endregion

		public GestureToolSet()
		{
			this.m_ManipGestureColl = new ObservableCollectionImpl<IGestureTool>();
			this.m_ViewGestureColl = new ObservableCollectionImpl<IGestureTool>();

			// Both collections share one handler, because the counting does not depend on which
			// list a gesture is in.
			m_ManipGestureColl.CollectionChanged += new NotifyCollectionChangedEventHandler(GestureCollectionChanged);
			m_ViewGestureColl.CollectionChanged += new NotifyCollectionChangedEventHandler(GestureCollectionChanged);

		}

		#region View Gestures Property

		public IList<IGestureTool> ViewGestures
		{
			get
			{
				if (Locked)
				{
					return new List<IGestureTool>(m_ViewGestureColl).AsReadOnly();
				}

				return m_ViewGestureColl;
			}
		}

		#endregion


		#region Implementation Details

		void GestureCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// A Replace notification carries both lists, so the replaced gesture is decremented
			// before the new one is counted.
			UpdateInstanceMapper(e.OldItems, e.NewItems);
		}

		private void UpdateInstanceMapper(DiagramComponent oldOne, DiagramComponent newOne)
		{
			if (oldOne != null)
			{

				foreach (IGestureTool gest in ManipulatingGestures)
				{
					DecreaseRemoveInstanceMapping(oldOne, gest);
				}

				foreach (IGestureTool gest in ViewGestures)
				{
					DecreaseRemoveInstanceMapping(oldOne, gest);
				}
			}

			if (newOne != null)
			{
				foreach (IGestureTool gest in ManipulatingGestures)
				{
					IncreaseAddInstanceMapping(newOne, gest);
				}

				foreach (IGestureTool gest in ViewGestures)
				{
					IncreaseAddInstanceMapping(newOne, gest);
				}
			}
		}

		private void UpdateInstanceMapper(IList oldItems, IList newItems)
		{
			// With no component assigned nothing is counted. Gestures added before assignment are
			// counted when DiagramComponent is later set, because that setter walks both lists.
			if (DiagramComponent != null)
			{
				if (oldItems != null)
				{
					foreach (IGestureTool gest in oldItems)
					{
						DecreaseRemoveInstanceMapping(DiagramComponent, gest);
					}
				}

				if (newItems != null)
				{
					foreach (IGestureTool gest in newItems)
					{
						IncreaseAddInstanceMapping(DiagramComponent, gest);
					}
				}
			}
		}

		private void IncreaseAddInstanceMapping(DiagramComponent dc, Object o)
		{
			// A gesture already in the table must belong to dc, and its Count then grows by one.
			// An unknown gesture gets a new entry with Count 1, but only when dc is non-null.
			if (DiagramComponent.InstanceMapper.ContainsKey(o))
			{
				if (((GestureDiagramMapping)DiagramComponent.InstanceMapper[o]).DiagramComponent != dc)
				{
					throw new Exception("Cannot use one instance of gesture in several DiagramComponents at the same time");
				}

				((GestureDiagramMapping)DiagramComponent.InstanceMapper[o]).Count++;
			}
			else
			{
				if (dc != null)
				{
					DiagramComponent.InstanceMapper.Add(o, new GestureDiagramMapping(dc, 1));
				}
			}
		}

		private void DecreaseRemoveInstanceMapping(DiagramComponent dc, Object o)
		{
			// Gestures missing from the table are ignored. The entry is dropped at zero: a gesture
			// in both lists goes from 2 to 1 when removed from one list, and leaves the table only
			// when removed from the other as well.
			if (DiagramComponent.InstanceMapper.ContainsKey(o))
			{
				if (((GestureDiagramMapping)DiagramComponent.InstanceMapper[o]).DiagramComponent != dc)
				{
					throw new Exception("Cannot use one instance of gesture in several DiagramComponents at the same time");
				}

				((GestureDiagramMapping)DiagramComponent.InstanceMapper[o]).Count--;

				if (((GestureDiagramMapping)DiagramComponent.InstanceMapper[o]).Count == 0)
				{
					DiagramComponent.InstanceMapper.Remove(o);
				}
			}
		}

		/// <summary>
		/// Lock and Unlock only flip the flag that the two list getters read. They do not block
		/// changes made through a live list that was obtained earlier.
		/// </summary>
		internal void Lock()
		{
			m_Locked = true;
		}

		internal void Unlock()
		{
			m_Locked = false;
		}

		#endregion
	}
}
