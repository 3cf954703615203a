/*
 * Keeps two values, the project array and a save flag, in an object-keyed dictionary stored in the
 * current command context's workspace, and declares four named rendezvous points. The getters
 * return null or false when no context is current or nothing was set, and the setters then do
 * nothing. Unlike AddCommandContract, a missing context never throws here.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using static RALROVO.ApplicationModel.Infrastructure.RC;
using RALROVO.Core.Extensions;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
    public static class CloseSolutionCommandContract
    {
        private static readonly object DefaultKey = new object();
        public static readonly Rendezvous Prepare_0 = Rendezvous.Get(nameof(Prepare_0));
        public static readonly Rendezvous Rebuild_1 = Rendezvous.Get(nameof(Rebuild_1));
        public static readonly Rendezvous Save_2 = Rendezvous.Get(nameof(Save_2));
        public static readonly Rendezvous Close_3 = Rendezvous.Get(nameof(Close_3));

        private const string WorkspaceKey = "CloseCommandContract.Targets";

        public static Item[] Projects
        {
            get => TryGetResult<Item[]>(CommandContext.Current, "projects");
            set => TrySetResult<Item[]>(CommandContext.Current, "projects", value);
        }

        public static bool ProjectSave
        {
            get => TryGetResult<bool>(CommandContext.Current, "projectSave");
            set => TrySetResult<bool>(CommandContext.Current, "projectSave", value);
        }

        /// <summary>
        /// The stored object is cast to T, so each key must be read with the type it was written
        /// with.
        /// </summary>
        private static T TryGetResult<T>(CommandContext cc, object key, T defaultResult = default)
        {
            return cc is null
                ? defaultResult
                : GetDictionary(cc).TryGetValue(key, out var result) ? (T)result : defaultResult;
        }

        private static void TrySetResult<T>(CommandContext cc, object key, T result)
        {
            if (cc is null)
            {
                return;
            }

            GetDictionary(cc)[key] = result;
        }

        /// <summary>
        /// The dictionary is created on first use, so even a read leaves an empty dictionary in the
        /// workspace.
        /// </summary>
        private static Dictionary<object, object> GetDictionary(CommandContext cc)
            => (Dictionary<object, object>)cc.Workspace.GetCreate(WorkspaceKey, () => new Dictionary<object, object>());
    }
}
