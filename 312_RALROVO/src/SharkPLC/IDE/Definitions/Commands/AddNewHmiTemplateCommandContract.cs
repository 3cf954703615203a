/*
 * Static helpers store the results of an add-HMI-template command in the current CommandContext,
 * inside one dictionary kept in that context's Workspace under the WorkspaceKey. The public
 * setters and getters each work with one fixed key through the generic helpers, and they always
 * read CommandContext.Current. Each setter writes its key once, so a second write in the same
 * command throws. The getters give defaults when a key is absent: an empty target list, default
 * values for the item and the dialog result, and allowed as true. The Rendezvous fields name the
 * steps of the flow.
 */
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using static RALROVO.ApplicationModel.Infrastructure.RC;
using static RALROVO.SharkPLC.IDE.Views.Dialog.NewHmiTemplateDialog;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
    public static class AddNewHmiTemplateCommandContract
    {
        #region rendezvous

        /// <summary>
        /// Event fired when target elements were determined. 
        /// </summary>
        public static readonly Rendezvous TargetsDetermined = RC.Get("TargetsDetermined");

        /// <summary>
        /// Event fired when add new element dialog was triggered.
        /// </summary>
        public static readonly Rendezvous OpenDialog = RC.Get("OpenDialog");

        /// <summary>
        /// Event fired when new element details were received from dialog.
        /// </summary>
        public static readonly Rendezvous CheckDialogResult = RC.Get("CheckDialogResult");

        /// <summary>
        /// Event fired when new element object was created.
        /// </summary>
        public static readonly Rendezvous CreateTemplate = RC.Get("CreateTemplate");

        /// <summary>
        /// Event fired after the new command element is created.
        /// </summary>
        public static readonly Rendezvous AfterTemplateCreated = RC.Get("AfterTemplateCreated");

        /// <summary>
        /// Event fired when the editor for the element can be opened.
        /// </summary>
        public static readonly Rendezvous OpenEditor = RC.Get("OpenEditor");

        #endregion

        #region workspace keys

        /// <summary>
        /// This key is the namespace-qualified class name, so this contract's dictionary has its
        /// own slot in a Workspace that other code may also fill.
        /// </summary>
        private const string WorkspaceKey = "RALROVO.SharkPLC.IDE.Definitions.Commands.AddNewHmiTemplateCommandContract";

        private const string TargetsKey = "Targets";
        private const string DialogResultKey = "DialogResultKey";
        private const string ResultItemKey = "ResultItemKey";
        private const string IsAllowedKey = "IsAllowedKey";

        #endregion

        #region setters

        /// <summary>
        /// This throws ArgumentNullException for a null list and NotSupportedException if targets
        /// were already set in this context.
        /// </summary>
        public static void SetTargets(IEnumerable<Item> targets)
        {
            SetResult(CommandContext.Current, TargetsKey, targets);
        }

        public static void SetResultItem(Item result)
        {
            SetResult(CommandContext.Current, ResultItemKey, result);
        }

        public static void SetDialogResult(HmiTemplateInfo dialogResult)
        {
            SetResult(CommandContext.Current, DialogResultKey, dialogResult);
        }

        /// <summary>
        /// The check comes first because SetResult refuses a key that is already present, so
        /// repeated calls write false only once and then do nothing.
        /// </summary>
        public static void DenyOperation()
        {
            if (IsOperationAllowed())
                SetResult(CommandContext.Current, IsAllowedKey, false);
        }

        #endregion

        #region getters

        /// <summary>
        /// If nothing was set, this returns an empty sequence rather than null, so callers can
        /// enumerate it without a check.
        /// </summary>
        public static IEnumerable<Item> GetTargets()
        {
            return TryGetResult(CommandContext.Current, TargetsKey, Enumerable.Empty<Item>());
        }

        public static Item GetResultItem()
        {
            return TryGetResult<Item>(CommandContext.Current, ResultItemKey);
        }

        public static HmiTemplateInfo GetDialogResult()
        {
            return TryGetResult<HmiTemplateInfo>(CommandContext.Current, DialogResultKey);
        }

        /// <summary>
        /// The default is true, so the operation counts as allowed until DenyOperation stores
        /// false.
        /// </summary>
        public static bool IsOperationAllowed()
        {
            return TryGetResult(CommandContext.Current, IsAllowedKey, defaultResult: true);
        }

        #endregion

        #region generic setters

        /// <summary>
        /// This is write-once: a null value, context or key throws ArgumentNullException, and an
        /// existing key throws NotSupportedException instead of being overwritten.
        /// </summary>
        private static void SetResult<T>(CommandContext cc, object key, T result)
        {
            if (result == null || cc == null || key == null)
                throw new System.ArgumentNullException();

            var results = GetDictionary(cc);
            if (results.ContainsKey(key))
                throw new System.NotSupportedException();
            results[key] = result;
        }

        /// <summary>
        /// Unlike SetResult, this appends to a value already stored. The existing entry is cast to
        /// IEnumerable&lt;object&gt; and concatenated with the new array, so the stored value
        /// becomes a lazy Concat sequence.
        /// </summary>
        private static void SetOrMergeResult(CommandContext cc, object key, object[] result)
        {
            if (result == null || cc == null || key == null)
                throw new System.ArgumentNullException();

            var results = GetDictionary(cc);

            object existing = null;

            if (results.TryGetValue(key, out existing))
            {
                existing = ((IEnumerable<object>)existing).Concat(result);
            }
            else
                existing = result;

            results[key] = existing;

        }

        #endregion

        #region generic getters

        /// <summary>
        /// Only the context is checked for null. A stored value of another type makes the (T) cast
        /// throw InvalidCastException.
        /// </summary>
        private static T TryGetResult<T>(CommandContext cc, object key, T defaultResult = default(T))
        {
            if (cc == null)
                throw new System.ArgumentNullException();

            var results = GetDictionary(cc);
            object result;
            if (results.TryGetValue(key, out result))
                return (T)result;

            return defaultResult;
        }

        private static Dictionary<object, object> GetDictionary(CommandContext cc)
        {

            // The factory passed to GetCreate supplies a new empty dictionary. The result is cast
            // to Dictionary<object, object>, so a different object stored under WorkspaceKey would
            // throw here.
            return (Dictionary<object, object>)((IDictionary<string, object>)cc.Workspace).GetCreate<string, object>(WorkspaceKey, () => new Dictionary<object, object>());
        }

        #endregion
    }
}
