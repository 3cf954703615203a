/*
 * Holds a group's list of actions and runs them in order. Each action is first initialized with
 * the logger factory, then has its templates resolved against remote data, context and
 * acknowledgement codes, and is then executed through the controller manager. A failure in one
 * action is logged and does not stop the others. The list can also be rendered as one audit
 * string, validated after deserialization, deep-copied, or replaced from a prototype definition.
 */
using RALROVO.Domain2.ServerAccess;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.NotificationLibrary.Shared.Action.Acknowledge;
using RALROVO.NotificationLibrary.Shared.Condition;
using RALROVO.NotificationLibrary.Shared.Data;
using RALROVO.NotificationLibrary.Shared.Prototype;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RALROVO.NotificationLibrary.Shared.Action
{
    /// <summary>
    /// All items in Actions are executed all regardless on result of notices of one action (Actions result as AND operation for items in Actions.)
    /// 
    /// Actions is bound to group
    /// </summary>
    public class Actions : PrototypeImplBase
    {
        /// <summary>
        /// Separator placed between the action strings in GetActionsAsString.
        /// </summary>
        public const char RecipientsGeneralDelimiter = ';';

        /// <summary>
        /// Id of group to differentiate these Actions from others
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Notifications for this group
        /// </summary>
        public List<IAction> ActionList { get; private set; }

        /// <summary>
        /// The parameterless form leaves Id as Guid.Empty, which Validate reports as an error until
        /// Id is set.
        /// </summary>
        public Actions() : this(Guid.Empty, null) { }
        public Actions(Guid id) : this(id, null) { }
        public Actions(Guid id, IEnumerable<IAction> actions)
        {
            Id = id;
            ActionList = new List<IAction>();
            if (actions != null)
            {
                ActionList.AddRange(actions);
            }
        }

        public new static string PrototypeType { get { return "Actions"; } }

        /// <summary>
        /// Executes all actions in this instance (executes ActionList)
        /// </summary>
        public async Task Execute(
            ILoggerFactory loggerFactory,
            IActionControllerManager actionControllerManager,

            Domain2Client domain2Client,
            AuthRequest domain2Credentials,
            ConditionEvalCtx conditionEvalContext,
            GraphStateCtx graphStateCtx,
            IAckCodeManager ackCodeManager,

            Guid graphId,
            string graphVersion
            )
        {

            // Actions run one after another; each is awaited fully before the next starts.
            foreach (IAction action in ActionList)
            {
                try
                {
                    // Every action goes through the same sequence here: Init, then
                    // ResolveTemplates, then Execute.
                    action.Init(loggerFactory);

                    await action.ResolveTemplates(domain2Client, domain2Credentials, conditionEvalContext,graphStateCtx, ackCodeManager);
                    await action.Execute(actionControllerManager,conditionEvalContext, graphId,graphStateCtx);
                }catch(Exception e)
                {
                    // The exception is logged and swallowed, so the remaining actions still run
                    // and the caller sees no failure.
                    loggerFactory.CreateLogger<Actions>().LogError(e, "Actions.Execute");
                }
            }
        }

        public string GetActionsAsString()
        {
            // Two actions rendering as A and B give "[A;B]"; an empty list gives "[]".
            return string.Format("[{0}]", string.Join(RecipientsGeneralDelimiter.ToString(), ActionList.Select(x => x.GetActionAsString())));
        }

        /// <summary>
        /// Validation after deserizlization
        /// </summary>
        public bool Validate(IActionMessageResolver actionMessageResolver, out string errorMessage)
        {
            bool result = true;
            errorMessage = "";

            // Errors are appended rather than returned at once, so one call reports every problem.
            // For example, an empty Id plus one failing action yields two semicolon-terminated
            // entries and false.
            if (Id == Guid.Empty)
            {
                errorMessage += "Id of Actions can not be emty; ";
                result = false;
            }

            foreach (IAction action in ActionList)
            {
                string error;
                if (!action.Validate(actionMessageResolver, out error))
                {
                    errorMessage += string.Format("Id={0},Err={1}; ", action.GetId(), error);
                    result = false;
                }
            }

            return result;
        }

        public Actions Copy()
        {
            // MemberwiseClone would share the list, so a new list of per-action copies is built to
            // keep the copy's actions independent of this instance.
            var actions = (Actions)MemberwiseClone();
            actions.ActionList = new List<IAction>(ActionList.Select(a => a.Copy()));
            return actions;
        }

        public override void UpdateInstanceFromPrototype<T>(PrototypeDefinition<T> prototypeDef)
        {
            if (typeof(T) == typeof(Actions))
            {
                // The prototype's actions are copied first, so this instance never shares action
                // objects with the prototype; Id is left unchanged.
                Actions actions = (((Actions)(object)prototypeDef.PrototypeObject)).Copy();

                ActionList = actions.ActionList;

                PrototypeName = prototypeDef.PrototypeName;
                PrototypeVersion = prototypeDef.PrototypeVersion;
                IsPrototypeEvaluated = true;
            }
            else
            {
                // Only an Actions prototype is accepted; any other T throws.
                throw new Exception("Type for creating new instance from prototype is not Actions: " + typeof(T).FullName);
            }
        }
    }
}
