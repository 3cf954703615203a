/*
 * Stores the inputs and intermediate results of an add-to-chart command in the current
 * CommandContext: the selected PLC item, the selected chart tool and a set of target variables.
 * All values live in one dictionary kept in the context's workspace under a fixed key, so the
 * command's steps share them while that workspace lives. With no current context, getters return
 * null, setters do nothing, and TargetsSet hands out a fresh empty set that is not kept.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Views;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
    public static class AddToChartCommandContract
    {
        private static readonly object DefaultKey = new object();

        public static readonly RC.Rendezvous TargetsComputed = RC.Get(nameof(TargetsComputed));
        public static readonly RC.Rendezvous ParametersEstimated = RC.Get(nameof(ParametersEstimated));
        public static readonly RC.Rendezvous AddedToChart = RC.Get(nameof(AddedToChart));

        /// <summary>
        /// Differs from the history contract's key, so both contracts can hold an entry named
        /// SelectedPlc in the same workspace without overwriting each other.
        /// </summary>
        const string WorkspaceKey = "AddToChartCommandContract.Targets";

        public static Item Plc
        {
            get { return TryGetResult<Item>(CommandContext.Current, "SelectedPlc"); }
            set { TrySetResult<Item>(CommandContext.Current, "SelectedPlc", value); }
        }

        public static ChartToolBase ChartTool
        {
            get { return TryGetResult<ChartToolBase>(CommandContext.Current, "SelectedChartTool"); }
            set { TrySetResult<ChartToolBase>(CommandContext.Current, "SelectedChartTool", value); }
        }

        public static HashSet<VariableModel> TargetsSet
        {
            get { return TryGetOrAddResult<HashSet<VariableModel>>(CommandContext.Current, nameof(TargetsSet), () => new HashSet<VariableModel>()); }
        }

        /// <summary>
        /// The stored value is cast to T, so an entry of another type under the same key throws
        /// InvalidCastException.
        /// </summary>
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
        /// On a missing key, the factory result, or default(T) with no factory, is stored and then
        /// read back by a second call that finds it. A stored null is returned as null later rather
        /// than recreated.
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
            return (Dictionary<object, object>)cc.Workspace.GetCreate(WorkspaceKey, () => new Dictionary<object, object>());
        }
    }
}
