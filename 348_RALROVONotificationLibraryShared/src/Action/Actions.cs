/*
 * Holds an ordered list of actions under an id, and runs, validates and copies them as a unit.
 * Execute walks the list in order and, for each action, calls Init, then ResolveTemplates, then
 * the action's own Execute, so templates are resolved before the action runs. An instance can also
 * take its actions from a prototype through UpdateInstanceFromPrototype, which replaces the list
 * with copies of the prototype's actions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RALROVO.NotificationLibrary.Shared.Condition;
using RALROVO.NotificationLibrary.Shared.CustomValue;
using RALROVO.NotificationLibrary.Shared.Data;
using RALROVO.NotificationLibrary.Shared.Prototype;
using Microsoft.Extensions.Logging;
using RALROVO.Domain2.ServerAccess;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.NotificationLibrary.Shared.Action.Acknowledge;

namespace RALROVO.NotificationLibrary.Shared.Action {
    public class Actions : PrototypeImplBase, IDataWithId {
        #region public properties
        public Guid Id { get; set; }
        public String Comment { get; set; }
        public List<IAction> ActionList { get; private set; }
        public static String PrototypeType { get { return "Actions"; } }
        #endregion

        #region Ctor

        public Actions() : this(Guid.Empty, null) { }

        public Actions(Guid id) : this(id, null) { }

        /// <summary>
        /// A null actions sequence leaves ActionList empty rather than null, so the other methods
        /// can iterate it without a check; the shorter constructors pass null and so start empty.
        /// </summary>
        public Actions(Guid id, IEnumerable<IAction> actions) {
            Id = id;
            ActionList = new List<IAction>();

            if (actions != null)
                ActionList.AddRange(actions);
        }

        #endregion

        public const Char RecipientsGeneralDelimiter = ';';

        public async Task Execute(ILoggerFactory loggerFactory, IActionControllerManager actionControllerManager, Domain2Client domain2Client, AuthRequest domain2Credentials, 
            ConditionEvalCtx conditionEvalContext, GraphStateCtx graphStateCtx, IAckCodeManager ackCodeManager, Guid graphId, String graphVersion) {
            foreach (var action in ActionList) {
                // The try sits inside the loop, so an exception from one action is logged and the
                // remaining actions still run.
                try {
                    action.Init(loggerFactory);
                    var resultResolve = await action.ResolveTemplates(domain2Client, domain2Credentials, conditionEvalContext, graphStateCtx, ackCodeManager);
                    var resultExecute = await action.Execute(actionControllerManager, conditionEvalContext, graphId, graphStateCtx);
                }
                catch (System.Exception e) {
                    loggerFactory.CreateLogger<Actions>().LogError(e, String.Format("Actions.Execute; grouId={0}; graphId={1}", graphStateCtx.GroupId, graphId));
                }
            }
        }

        /// <summary>
        /// Collects every failure instead of stopping at the first: an empty Id adds one message,
        /// and each failing action appends "Id=&lt;its id&gt;,Err=&lt;its message&gt;; ". Returns
        /// false if any check failed; errorMessage stays empty when all pass.
        /// </summary>
        public Boolean Validate(IActionMessageResolver actionMessageResolver, IEnumerable<ICustomValue> customValues, out String errorMessage) {
            var result = true;
            errorMessage = "";

            if (Id == Guid.Empty) {
                errorMessage += "Id of Actions can not be emty; ";
                result = false;
            }

            foreach (var action in ActionList) {
                var tmp = "";
                if (!action.Validate(actionMessageResolver, customValues, out tmp)) {
                    errorMessage += String.Format("Id={0},Err={1}; ", action.GetId(), tmp);
                    result = false;
                }
            }

            return result;
        }

        #region --- load and save methods ---
        /// <summary>
        /// MemberwiseClone shares Id, Comment and the prototype fields, but the list is rebuilt
        /// from each action's Copy, so adding or removing actions in the copy leaves the original
        /// list untouched.
        /// </summary>
        public Actions Copy() {
            var result = (Actions)this.MemberwiseClone();
            result.ActionList = new List<IAction>(ActionList.Select(a => a.Copy()));
            return result;
        }
        #endregion

        public override void UpdateInstanceFromPrototype<T>(PrototypeDefinition<T> prototypeDef) {
            if (typeof(T) == typeof(Actions)) {
                // The prototype's actions are copied before being taken, so this instance does not
                // share the prototype's list; its own Id and Comment are kept.
                var actionsSource = (prototypeDef.PrototypeObject as Actions).Copy();
                ActionList = actionsSource.ActionList;

                PrototypeName = prototypeDef.PrototypeName;
                PrototypeVersion = prototypeDef.PrototypeVersion;
                IsPrototypeEvaluated = true;
            }
            else
                throw new System.Exception("Type for creating new instance from prototype is not Actions: " + typeof(T).FullName);
        }
    }

}
