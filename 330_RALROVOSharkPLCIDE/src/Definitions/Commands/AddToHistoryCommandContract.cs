/*
 * Keeps the state shared by the steps of an add-to-history command: the selected PLC item, the
 * history log item and a set of target variables, all in one dictionary inside the current
 * CommandContext's workspace. Values are read and written only while a context is current;
 * otherwise reads yield null and writes are dropped.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
    public static class AddToHistoryCommandContract
    {
        private static readonly object DefaultKey = new object();

        public static readonly RC.Rendezvous TargetsComputed = RC.Get(nameof(TargetsComputed));
        public static readonly RC.Rendezvous LogTargetComputed = RC.Get(nameof(LogTargetComputed));
        public static readonly RC.Rendezvous ProbesModified = RC.Get(nameof(ProbesModified));

        /// <summary>
        /// Separate from the chart contract's key, so the SelectedPlc entries of the two contracts
        /// never collide.
        /// </summary>
        const string WorkspaceKey = "AddToHistoryCommandContract.Targets";

        public static Item Plc
        {
            get { return TryGetResult<Item>(CommandContext.Current, "SelectedPlc"); }
            set { TrySetResult<Item>(CommandContext.Current, "SelectedPlc", value); }
        }

        public static Item HistoryLog
        {
            get { return TryGetResult<Item>(CommandContext.Current, nameof(HistoryLog)); }
            set { TrySetResult<Item>(CommandContext.Current, nameof(HistoryLog), value); }
        }

        public static HashSet<VariableModel> TargetsSet
        {
            // Created on first access and the same instance returned afterwards within one
            // context, so callers add targets to it in place.
            get { return TryGetOrAddResult<HashSet<VariableModel>>(CommandContext.Current, nameof(TargetsSet), () => new HashSet<VariableModel>()); }
        }

        static T TryGetResult<T>(CommandContext cc, object key, T defaultResult = default(T))
        {
            if (cc == null)
                return defaultResult;

            object result;

            if (GetDictionary(cc).TryGetValue(key, out result))
                return (T)result;

            return defaultResult;
        }

        /// <summary>
        /// Stores the factory result, or default(T), under a missing key, then recurses once to
        /// read it back through the cast.
        /// </summary>
        static T TryGetOrAddResult<T>(CommandContext cc, object key, System.Func<T> factory = null)
        {
            if (cc == null)
                return (factory ?? (() => default(T))).Invoke();

            object result;

            Dictionary<object, object> dict = GetDictionary(cc);

            if (dict.TryGetValue(key, out result))
                return (T)result;

            dict[key] = (factory ?? (() => default(T))).Invoke();
            return TryGetOrAddResult<T>(cc, key);
        }

        static void TrySetResult<T>(CommandContext cc, object key, T result)
        {
            if (cc == null)
                return;

            GetDictionary(cc)[key] = result;
        }

        static Dictionary<object, object> GetDictionary(CommandContext cc)
        {
            // The cast assumes whatever sits under WorkspaceKey is a Dictionary<object, object>;
            // any other object stored there throws InvalidCastException.
            return (Dictionary<object, object>)cc.Workspace.GetCreate(WorkspaceKey, () => new Dictionary<object, object>());
        }
    }
}
