/*
 * Becomes true once a set time has passed since initialization. Initialize records the current UTC
 * time and Evaluate compares the elapsed time with Delay. The start time is saved and restored as
 * a tick count, so the wait continues across a reload instead of restarting.
 */
using System;
using RALROVO.NotificationLibrary.Shared.Condition;
using RALROVO.NotificationLibrary.Shared.Data;
using Microsoft.Extensions.Logging;

namespace RALROVO.NotificationLibrary.Base.Condition
{
    public class ConditionDelay : ConditionBase
	{
		/// <summary>
		/// Null means no delay; Evaluate then returns true even without Initialize.
		/// </summary>
		public TimeSpan? Delay { get; set; }
		private DateTime? m_Initialized;

		public ConditionDelay() : this(Guid.Empty, null)
		{
		}

		public ConditionDelay(Guid id, TimeSpan? delay) : base(id)
		{
			m_Initialized = null;
			Delay = delay;
		}

		public override void Initialize(ConditionEvalCtx ctxEvalData, Microsoft.Extensions.Logging.ILoggerFactory loggerFactory)
		{
			m_Initialized = DateTime.UtcNow;
		}

		public override ConditionEvalResult Evaluate(ConditionEvalCtx ctxEvalData, GraphStateCtx graphStateCtx)
		{
			// With a delay set, evaluating before Initialize or InitializeFromStore throws rather
			// than assuming a start time.
			if (Delay != null && m_Initialized == null)
			{
				throw new Exception("Condition is not initialized");
			}
			// Example: with Delay at 10 minutes and a start at 10:00 UTC, the result is false at
			// 10:05 and true from 10:10 on.
			bool res = Delay==null || (Delay != null && ((DateTime.UtcNow - m_Initialized) >= Delay));
			return new ConditionEvalResult(res);
		}

		public override string GetConditionAsString()
		{
			return $"{GetConditionType()}={(Delay==null?"null":Delay.ToString())}";
		}

		public override string GetConditionType()
	    {
		    return "delay";
	    }

		#region manage state

		public override void InitializeFromStore(ConditionEvalCtx conditionEvalCtx, Microsoft.Extensions.Logging.ILoggerFactory loggerFactory, string serializedObjectFromStore)
		{
			// Initialize first sets the start to now, and that value stays when the stored string
			// is empty; a non-empty string replaces it, and long.Parse throws on non-numeric text.
			Initialize(conditionEvalCtx, loggerFactory);

			if (!string.IsNullOrEmpty(serializedObjectFromStore))
			{
				m_Initialized = new DateTime(long.Parse(serializedObjectFromStore));
			}
		}

		public override string GetSerializedObjectForStore()
		{
			if (m_Initialized != null)
			{
				// Ticks of the UTC start time, which InitializeFromStore turns back into a
				// DateTime.
				return ((DateTime)m_Initialized).Ticks.ToString();
			}

			return string.Empty;
		}

		#endregion manage state
	}
}
