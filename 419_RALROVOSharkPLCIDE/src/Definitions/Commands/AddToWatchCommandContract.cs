/*
 * Exposes values shared while a watch command runs. The selected PLC, the watch tool and a set of
 * target variables are kept in a dictionary in the current command context's workspace, beside
 * named rendezvous points. Every accessor tolerates a missing context: reads return defaults and
 * writes are dropped.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
    using System.Collections.Generic;
    using ApplicationModel.Infrastructure;
    using ApplicationModel.Infrastructure.Document;
    using CodeModel;
    using Core.Extensions;
    using Views;

    public static class AddToWatchCommandContract
    {
        public static Item Plc
        {
            get { return TryGetResult<Item>(CommandContext.Current, "SelectedPlc"); }
            set { TrySetResult(CommandContext.Current, "SelectedPlc", value); }
        }

        public static Watch WatchTool
        {
            get { return TryGetResult<Watch>(CommandContext.Current, "WatchTool"); }
            set { TrySetResult(CommandContext.Current, "WatchTool", value); }
        }

        public static readonly RC.Rendezvous
            TargetsComputed = RC.Get("TargetsComputed");

        public static readonly RC.Rendezvous
            WatchTargetComputed = RC.Get("LogTargetComputed");

        public static readonly RC.Rendezvous
            WatchesModified = RC.Get("WatchesModified");

        /// <summary>
        /// With no current context this returns a new empty set on each call and keeps nothing, so
        /// additions to it are lost.
        /// </summary>
        public static HashSet<VariableModel> TargetsSet
        {
            get { return TryGetOrAddResult(CommandContext.Current, "TargetsSet", () => new HashSet<VariableModel>()); }
        }

        private static readonly object 
            DefaultKey = new object();

        private const string
            WorkspaceKey = "AddToWatchCommandContract.Targets";

        private static T TryGetResult<T>(
            CommandContext cc, object key, T defaultResult = default)
        {
            if (cc == null) return defaultResult;

            object res;
            // A stored value of another type makes the cast throw instead of returning the
            // default.
            return GetDictionary(cc).TryGetValue(key, out res)
                ? (T)res
                : defaultResult;
        }

        private static T TryGetOrAddResult<T>(
            CommandContext cc, object key, System.Func<T> factory = null)
        {
            if (cc == null) return (factory ?? (() => default(T)))();

            object res;
            Dictionary<object, object> dict = GetDictionary(cc);
            if (dict.TryGetValue(key, out res)) return (T)res;

            // Stores the factory result, then calls itself without a factory; the key now exists,
            // so that second call returns the stored value cast to T.
            dict[key] = (factory ?? (() => default(T)))();
            return TryGetOrAddResult<T>(cc, key);
        }

        private static void TrySetResult<T>(
            CommandContext cc, object key, T result)
        {
            if (cc == null) return;

            GetDictionary(cc)[key] = result;
        }

        private static Dictionary<object, object> GetDictionary(CommandContext cc)
        {
            // Values for all keys of this class share one dictionary under WorkspaceKey in the
            // context's workspace.
            return (Dictionary<object, object>)cc.Workspace.GetCreate(
                WorkspaceKey, () => new Dictionary<object, object>());
        }
    }
}
