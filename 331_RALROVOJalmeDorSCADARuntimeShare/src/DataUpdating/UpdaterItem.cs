/*
 * Wraps a communication variable for the data-updating drivers, together with retry-penalty state:
 * a penalty base interval and the time the penalty expires. Callers set and reset that state; this
 * class only stores it. UpdaterItemsList is a synchronized list of these items that is handed to
 * drivers.
 */
using System;
using System.Collections;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating
{
	public class UpdaterItem
	{
		private CommunicationVariable m_variable;

		private TimeSpan m_penalty_base = NO_PENALTY;
		private DateTime m_penalty_expiration = DateTime.MinValue;
		private int m_PriorityRefresh = 0;
		/// <summary>
		/// These are public static and not readonly, so any code can change the limits for every
		/// item; nothing in this class applies them.
		/// </summary>
		public static TimeSpan MAX_PENALTY = TimeSpan.FromSeconds(60.0);
		public static TimeSpan MIN_PENALTY = TimeSpan.FromSeconds(1.0);
		public static readonly TimeSpan NO_PENALTY = TimeSpan.FromTicks(0);
		public static double PENALTY_GROWTH_RATE = 1.5;

		public int PriorityRefresh
		{
			get { return m_PriorityRefresh; }
			set { m_PriorityRefresh = value; }
		}
		public CommunicationVariable CommVariable { get { return m_variable; } }

		public TimeSpan PenaltyBase { get { return m_penalty_base; } }
		public DateTime PenaltyRestart { get { return m_penalty_expiration; } }

		public UpdaterItem(CommunicationVariable comm_variable)
		{
			m_variable = comm_variable;
			m_penalty_base = NO_PENALTY;
			m_penalty_expiration = DateTime.MinValue;
			m_PriorityRefresh = 0;
		}

		public void ResetPenalties()
		{
			m_penalty_base = NO_PENALTY;
			m_penalty_expiration = DateTime.MinValue;
		}

		/// <summary>
		/// Overwrites both penalty fields without comparing them with MIN_PENALTY or MAX_PENALTY.
		/// When set_comm_error is true and a variable exists, it also sets the Input quality to Bad
		/// plus CommError.
		/// </summary>
		public void SetPenalties(TimeSpan penalty_base, DateTime penalty_expiration, bool set_comm_error)
		{
			m_penalty_base = penalty_base;
			m_penalty_expiration = penalty_expiration;

			if (set_comm_error && m_variable != null)
			{
				RuntimeValueAttributes input_value_data = m_variable.GetValueData(ValueSelection.Input);
				input_value_data.Quality = (ValueQuality.Bad | ValueQuality.CommError);
				m_variable.SetValueData(ValueSelection.Input, input_value_data);
			}
		}
	}

	public class UpdaterItemsList : IEnumerable
	{
		private ArrayList m_items;

		public UpdaterItemsList()
		{
			m_items = ArrayList.Synchronized(new ArrayList());
		}

		public void Add(UpdaterItem item)
		{
			m_items.Add(item);
		}

		public void Clear()
		{
			m_items.Clear();
		}

		public int Count { get { return m_items.Count; } }

		public UpdaterItem this[int index] { get { return m_items[index] as UpdaterItem; } }

		#region IEnumerable Members

		/// <summary>
		/// The synchronized wrapper covers single calls only. Enumeration is not locked, so an Add
		/// during a foreach makes the enumerator throw.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return m_items.GetEnumerator();
		}

		#endregion
	}
}
