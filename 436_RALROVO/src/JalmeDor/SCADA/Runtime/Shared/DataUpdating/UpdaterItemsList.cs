/*
 * Holds UpdaterItem objects in a synchronized ArrayList, with count, indexed access, add, clear
 * and enumeration.
 */
using System.Collections;

namespace RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating {
	public class UpdaterItemsList : IEnumerable {
		// ***** Non - brec
		ArrayList m_items;
		
		// ***** Properties

		public int Count {
			get { return m_items.Count; }
			}
		
		/// <summary>
		/// An out-of-range index throws ArgumentOutOfRangeException from the ArrayList.
		/// </summary>
		public UpdaterItem this [int index] {
			get { return m_items[index] as UpdaterItem; }
			}

		// ***** Methods

		public UpdaterItemsList () {
            // Each single call is thread-safe, but enumeration is not. Adding or clearing from
            // another thread during a loop can throw InvalidOperationException.
            m_items = ArrayList.Synchronized(new ArrayList());
			}
		
		public void Add (UpdaterItem item) {
			m_items.Add (item);
			}

		public void Clear () {
			m_items.Clear ();
			}
		
		public IEnumerator GetEnumerator () {
			return m_items.GetEnumerator ();
			}
		
		} // class UpdaterItemsList
	}
