/*
 * A condition that always evaluates true and keeps no runtime state. Initialization does nothing,
 * and saving yields no stored content.
 */
using System;
using RALROVO.NotificationLibrary.Shared.Condition;
using RALROVO.NotificationLibrary.Shared.Data;
using Microsoft.Extensions.Logging;

namespace RALROVO.NotificationLibrary.Base.Condition
{
	public sealed class ConditionTrue : ConditionBase
	{
		public ConditionTrue() : this(Guid.Empty)
		{
		}

		public ConditionTrue(Guid id) : base(id)
		{
		}

		public override void Initialize(ConditionEvalCtx ctxEvalData, ILoggerFactory loggerFactory)
		{
		}

		/// <summary>
		/// Ignores both contexts and adds nothing to the graph state.
		/// </summary>
		public override ConditionEvalResult Evaluate(ConditionEvalCtx ctxEvalData, GraphStateCtx graphStateCtx)
		{
			return new ConditionEvalResult(true);
		}
		public override string GetConditionAsString()
		{
			return "True";
		}
		public override string GetConditionType()
	    {
		    return "True";
	    }

		#region manage state

		/// <summary>
		/// Restoring ignores the stored string and only runs the empty Initialize.
		/// </summary>
		public override void InitializeFromStore(ConditionEvalCtx conditionEvalCtx, Microsoft.Extensions.Logging.ILoggerFactory loggerFactory, string serializedObjectFromStore)
		{
			Initialize(conditionEvalCtx, loggerFactory);
		}

		/// <summary>
		/// Nothing needs restoring, because Evaluate depends on no runtime state.
		/// </summary>
		public override string GetSerializedObjectForStore()
		{
			return string.Empty;
		}

		#endregion manage state
	}
}
