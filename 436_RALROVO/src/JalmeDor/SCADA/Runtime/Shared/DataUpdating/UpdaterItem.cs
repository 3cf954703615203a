/*
 * Wraps one CommunicationVariable for the data updater together with its retry penalty: a base
 * delay and the time the penalty ends. This class only stores penalty values handed in by the
 * caller. SetPenalties can also mark the variable's input value as bad with a communication error,
 * and ResetPenalties returns the item to its fresh state.
 */
using System;

using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating {
	public class UpdaterItem {
		// ***** Constants

		public static readonly TimeSpan MAX_PENALTY = TimeSpan.FromMinutes(1.0);	// 1 minute
		public static readonly TimeSpan MIN_PENALTY = TimeSpan.FromSeconds(1.0); // 1 seconds
		public static readonly TimeSpan NO_PENALTY = TimeSpan.FromTicks(0L); // 0

		/// <summary>
		/// Static and not readonly, so a change at run time affects every item.
		/// </summary>
		public static double PENALTY_GROWTH_RATE = 1.5;


		// ***** Non - brec
		private CommunicationVariable m_variable;
		private TimeSpan m_penalty_base;
		/// <summary>
		/// DateTime.MinValue means no penalty is pending, since every real time is later.
		/// </summary>
		private DateTime m_penalty_expiration;
		private int m_PriorityRefresh = 0;

		public int PriorityRefresh {
			get { return m_PriorityRefresh; }
			set { m_PriorityRefresh = value; }
		}

		// ***** Properties

		public CommunicationVariable CommVariable {
			get { return m_variable; }
		}

		public TimeSpan PenaltyBase {
			get { return m_penalty_base; }
		}

		public DateTime PenaltyRestart {
			get { return m_penalty_expiration; }
		}

		// ***** Methods

		public UpdaterItem (CommunicationVariable comm_variable) {
			m_variable = comm_variable;
			m_penalty_base = NO_PENALTY;
			m_penalty_expiration = DateTime.MinValue;
			m_PriorityRefresh = 0;
			}

		public void ResetPenalties () {
			m_penalty_base = NO_PENALTY;
			m_penalty_expiration = DateTime.MinValue;
			}

		/// <summary>
		/// Stores both values as given, with no check against MIN_PENALTY or MAX_PENALTY.
		/// </summary>
		public void SetPenalties (TimeSpan penalty_base, DateTime penalty_expiration, bool set_comm_error) {
			m_penalty_base = penalty_base;
			m_penalty_expiration = penalty_expiration;
			
            if (set_comm_error) {
				if (m_variable != null) {
					// Reads the current input attributes and writes them back with only Quality
					// replaced, so the other fields of attrs are passed back unchanged. A null
					// variable skips this step.
					RuntimeValueAttributes attrs = m_variable.GetValueData (ValueSelection.Input);
                    attrs.Quality = ValueQuality.Bad | ValueQuality.CommError;
					m_variable.SetValueData (ValueSelection.Input, attrs);
					}
				}
			}

		} // class UpdaterItem
	}
