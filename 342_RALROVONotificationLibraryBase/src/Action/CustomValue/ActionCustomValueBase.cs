/*
 * Abstract base for actions that change one custom value, found by name or by id, inside a graph's
 * state. Execute does no work of its own: it hands the graph's custom-value context to the
 * abstract Compute. ResolveTemplates returns Ok without using its arguments. Validate checks the
 * target that the subclass returns from GetBaseData against the supplied custom values and
 * requires exactly one match. The logger stays null until Init runs, and CheckIsInit reports
 * NotInitialized until then.
 */
using RALROVO.Domain2.ServerAccess;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.NotificationLibrary.Base.Action.CustomValue.Data;
using RALROVO.NotificationLibrary.Shared.Action;
using RALROVO.NotificationLibrary.Shared.Action.Acknowledge;
using RALROVO.NotificationLibrary.Shared.Condition;
using RALROVO.NotificationLibrary.Shared.CustomValue;
using RALROVO.NotificationLibrary.Shared.Data;
using RALROVO.NotificationLibrary.Shared.Data.Persistence;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RALROVO.NotificationLibrary.Base.Action.CustomValue
{
    /// <summary>
    /// This is abstract class, action is transition function, provides computing operation between input and output values
    /// Default execution time is possible set 
    /// </summary>
    public abstract class ActionCustomValueBase : IAction, IJsonType, IDataWithId
    {
        /// <summary>
        /// Null until Init is called; CheckIsInit relies on that null to report NotInitialized.
        /// </summary>
        protected ILogger m_Logger;

        /// <summary>
        /// Chains to the Guid constructor with Guid.Empty, so an action built this way has an empty
        /// Id until Id is set.
        /// </summary>
        public ActionCustomValueBase() : this(Guid.Empty)
        {

        }

        public ActionCustomValueBase(Guid id)
        {
            Id = id;
        }

        public abstract String GetActionType();

        public abstract Result Compute(Guid graphId, GraphStateCtxCustomValues graphStateCtxCustomValues);


        /// <summary>
        /// Subclasses return the data that names the target value; Validate treats a null return as
        /// an error.
        /// </summary>
        protected abstract ActionCustomValueBaseData GetBaseData();


        /// <summary>
        /// Read only through GetExecutionTime; nothing in this class sets it, so it stays null
        /// unless a subclass assigns it.
        /// </summary>
        protected DateTime?     ExecutionTime       { get; set; }


        public Guid Id { get; set; }

        /// <summary>
        /// Custom-value actions have no templates, so this completes at once with Ok and ignores
        /// every argument.
        /// </summary>
        public Task<Result>     ResolveTemplates(Domain2Client domain2Client, AuthRequest domain2Credentials, ConditionEvalCtx conditionEvalContext, GraphStateCtx graphStateCtx, IAckCodeManager ackCodeManager)
        {
            return Task.FromResult(new Result(ResultCodeType.Ok));
        }


        /// <summary>
        /// Runs Compute synchronously and wraps its Result in a completed task; graphStateCtx must
        /// be non-null because its custom-value context is read directly.
        /// </summary>
        public Task<Result>     Execute(IActionControllerManager ActionControllerManager, ConditionEvalCtx conditionEvalContext, Guid graphId, GraphStateCtx graphStateCtx)
        {
            return Task.FromResult(Compute(graphId, graphStateCtx.GraphStateCtxCustomValues));
        }

        /// <summary>
        /// Collects every failed check and joins the messages with "; "; when all checks pass,
        /// errorMessage is an empty string and the result is true.
        /// </summary>
        public virtual Boolean Validate(IActionMessageResolver actionMessageResolver, IEnumerable<ICustomValue> customValues, out string errorMessage)
        {
            List<String> errorMessages = new List<String>();

            bool resIsValid = true;

            // A null or empty set fails here, which also keeps the lookup below from running on
            // it.
            if (customValues == null || customValues.Count() == 0)
            {
                errorMessages.Add("ActionCustomValueBase: customValues are empty");
                resIsValid                      = false;
            }

            ActionCustomValueBaseData baseData  = GetBaseData();

            if (baseData == null)
            {
                errorMessages.Add("ActionCustomValueBase: data of action is empty");
                resIsValid                      = false;
            }
            else
            {
                // A target needs either a non-empty name or a non-empty id; either one alone
                // passes.
                if (String.IsNullOrEmpty(baseData.ValueName) && (baseData.ValueId == null || baseData.ValueId == Guid.Empty))
                {
                    errorMessages.Add("ActionCustomValueBase: ValueName or ValueId is empty");
                    resIsValid                  = false;
                }
            }

            // Check value existence
            if (resIsValid == true)
            {
                // When ValueName is set, matching is by name only and ValueId is ignored;
                // otherwise each custom value is cast to IDataWithId and compared by id, so every
                // value must implement that interface.
                var valueFound = customValues.Where(x => { if (!String.IsNullOrEmpty(baseData.ValueName)) return x.Name == baseData.ValueName; else return (((IDataWithId)x).Id == baseData.ValueId.Value); });

                // Exactly one match is required: no match, or for example two values sharing a
                // name, fails, and the count found goes into the message.
                if (valueFound.Count() != 1)
                {
                    errorMessages.Add("ActionCustomValueBase: ValueName or ValueId is bad, found in graph set: " + valueFound.Count().ToString());
                    resIsValid                  = false;
                }
            }

            // Outs
            errorMessage                            = String.Join("; ", errorMessages);

            return resIsValid;
        }

        /// <summary>
        /// Makes a shallow copy, so reference fields such as the logger are shared with the
        /// original; subclasses with their own data override this.
        /// </summary>
        public virtual IAction Copy()
        {
            return (IAction) MemberwiseClone();
        }

        public void Init(ILoggerFactory loggerFactory)
        {
            // The logger category is the runtime type, so each subclass logs under its own type.
            m_Logger                                = loggerFactory.CreateLogger(GetType());
        }

        #region IDataWithId 

            public Guid GetId()
            {
                return Id;
            }

            public DateTime? GetExecutionTime()
            {
                return ExecutionTime;
            }
        #endregion


        // Utils

            protected Result CheckIsInit()
            {
                return new Result(m_Logger == null ? ResultCodeType.NotInitialized : ResultCodeType.Ok);
            }
    }
}
