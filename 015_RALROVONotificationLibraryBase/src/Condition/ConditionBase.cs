/*
 * Defines the shared contract for conditions. Each one carries a Guid Id, returns a type name and
 * a text form, is initialized, and is then evaluated against an evaluation context and a graph
 * state. It can also save its runtime state as a string and restore it later.
 */
using System;
using RALROVO.NotificationLibrary.Shared.Condition;
using RALROVO.NotificationLibrary.Shared.Data.Persistence;

namespace RALROVO.NotificationLibrary.Base.Condition
{
    public abstract class ConditionBase : ICondition, IJsonType
    {
	    public Guid Id { get; set; }
	    public ConditionBase() : this(Guid.Empty)
	    {
	    }

	    public ConditionBase(Guid id)
	    {
		    Id = id;
	    }

		public Guid GetId()
		{
			return Id;
		}

		public abstract string GetConditionAsString();

	    public abstract string GetConditionType();

	    /// <summary>
	    /// Prepares runtime state before Evaluate; ConditionDelay throws from Evaluate when this
	    /// step was skipped.
	    /// </summary>
	    public abstract void Initialize(ConditionEvalCtx ctxEvalData, Microsoft.Extensions.Logging.ILoggerFactory loggerFactory);

	    public abstract ConditionEvalResult Evaluate(ConditionEvalCtx ctxEvalData,
		    RALROVO.NotificationLibrary.Shared.Data.GraphStateCtx graphStateCtx);

		#region manage state

	    /// <summary>
	    /// Receives the string that GetSerializedObjectForStore produced earlier, so each subclass
	    /// must read back the same format it writes.
	    /// </summary>
	    public abstract void InitializeFromStore(ConditionEvalCtx conditionEvalCtx, Microsoft.Extensions.Logging.ILoggerFactory loggerFactory, string serializedObjectFromStore);
	    public abstract string GetSerializedObjectForStore();

	    #endregion
	}
}
