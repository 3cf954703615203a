/*
 * Keeps per-command results in a dictionary stored in the current CommandContext's workspace under
 * one fixed key, so values last as long as that command's workspace. TargetsSet creates a HashSet
 * of DpTableItem there on first access and returns that same set afterwards. The private helpers
 * read, create or overwrite entries, and each one falls back to a default or does nothing when
 * there is no context.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using static RALROVO.ApplicationModel.Infrastructure.RC;
using RALROVO.Core.Extensions;
using System;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
    public static class SCADAExportImportAddToHistoryCommandContract
    {
        private static readonly object DefaultKey = new object();

        private const string WorkspaceKey = "SCADAExportImport.AddToHistoryCommandContract.Targets";

        public static readonly Rendezvous TargetsComputed = Rendezvous.Get("TargetsComputed");

        /// <summary>
        /// With no current context the set is built anew on every read and is not stored, so items
        /// added to it are lost.
        /// </summary>
        public static HashSet<DpTableItem> TargetsSet => TryGetOrAddResult(CommandContext.Current, nameof(TargetsSet), () => new HashSet<DpTableItem>());

        private static T TryGetResult<T>(CommandContext cc, object key, T defaultResult = default)
        {
            if (cc == null) return defaultResult;

            var dict = GetDictionary(cc);
            if (dict.TryGetValue(key, out var resultObject)) return (T)resultObject;

            return defaultResult;
        }

        private static T TryGetOrAddResult<T>(CommandContext cc, object key, Func<T> factory = null)
        {
            // Without a context the factory's result is returned but not kept; a null factory
            // yields default(T).
            if (cc == null) return (factory ?? (() => default))();

            var dict = GetDictionary(cc);
            if (dict.TryGetValue(key, out var resultObject)) return (T)resultObject;

            dict[key] = (factory ?? (() => default))();

            // The recursive call finds the value just stored and returns it through the same cast
            // used for an existing entry.
            return TryGetOrAddResult<T>(cc, key, null);
        }

        private static void TrySetResult<T>(CommandContext cc, object key, T result)
        {
            if (cc == null) return;

            var dict = GetDictionary(cc);
            dict[key] = result;
        }

        /// <summary>
        /// The dictionary is created empty the first time a workspace is asked for this key, so all
        /// entries for one context share it.
        /// </summary>
        private static Dictionary<object, object> GetDictionary(CommandContext cc) => (Dictionary<object, object>)cc.Workspace.GetCreate(WorkspaceKey, () => new Dictionary<object, object>());
    }
}
