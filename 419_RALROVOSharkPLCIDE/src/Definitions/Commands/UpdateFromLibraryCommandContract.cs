namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
    using System.Collections.Generic;
    using ApplicationModel.Infrastructure;
    using ApplicationModel.Infrastructure.Document;
    using Core.Extensions;

    /// <summary>
    /// Holds per-command state for the update-from-library command in a dictionary kept in the
    /// current command context's workspace, so every step of one command run sees the same targets
    /// and replacements.
    /// </summary>
    public static class UpdateFromLibraryCommandContract
    {
        private const string WorkspaceKey = "UpdateFromLibraryCommandContract";

        /// <summary>
        /// Calling this twice within one command context throws NotSupportedException, because the
        /// "denied" key is set with SetResult.
        /// </summary>
        public static void DenyOperation()
        {
            SetResult("denied", true);
        }

        public static bool IsOperationAllowed()
        {
            object additionalResult;
            // Only whether the "denied" key is present matters; its stored value is never read.
            return !GetDictionary(CommandContext.Current).TryGetValue("denied", out additionalResult);
        }

        /// <summary>
        /// A rendezvous RC to be used for collecting the targets for the upgrade command.
        /// </summary>
        public static readonly RC.Rendezvous
            TargetsDetermined = RC.Get("TargetsDetermined");

        public static IEnumerable<Item> GetTargets()
        {
            return GetCreateReplacementDictionary().Keys;
        }

        /// <summary>
        /// Repeated targets collapse into one key, and calling this again for an existing target
        /// resets its replacement back to null.
        /// </summary>
        public static void SetTargets(IEnumerable<Item> ci)
        {
            IDictionary<Item, Item>
                repDict = GetCreateReplacementDictionary();

            foreach (Item c in ci)
            {
                // A null value marks an item as a target that has no replacement yet;
                // GetReplacement returns null for it, just as it does for an item that was never a
                // target.
                repDict[c] = null;
            }
        }

        /// <summary>
        /// A rendezvous RC to be used by the components wishing to update the target items.
        /// </summary>
        public static readonly RC.Rendezvous
            TargetsReplaced = RC.Get("TargetsReplaced");

        /// <summary>
        /// Gets the replacement of the item original.
        /// </summary>
        /// <param name="original">The item whose replacement needs to be found.</param>
        public static Item GetReplacement(Item original)
        {
            Item
                repl;

            return GetCreateReplacementDictionary().TryGetValue(original, out repl)
                ? repl
                : null;
        }

        /// <summary>
        /// Adds a replacement for an item to the update command context.
        /// </summary>
        /// <param name="original">The original item.</param>
        /// <param name="replacement">The replacement for the item.</param>
        public static void PushReplacement(Item original, Item replacement)
        {
            // Also adds original to the target set when it was not already there, because targets
            // are the dictionary keys.
            GetCreateReplacementDictionary()[original] = replacement;
        }

        private static IDictionary<Item, Item> GetCreateReplacementDictionary()
        {
            return GetCreateResult<IDictionary<Item, Item>>(ReplacementsKey, () => new Dictionary<Item, Item>());
        }

        private const string ReplacementsKey = "Replacements";


        private static T GetCreateResult<T>(object key, System.Func<T> factory)
        {
            return GetCreateResult(CommandContext.Current, key, factory);
        }

        private static void SetResult<T>(object key, T result)
        {
            SetResult(CommandContext.Current, key, result);
        }

        private static void SetResult<T>(
            CommandContext cc, object key, T result)
        {
            if (cc == null || key == null) throw new System.ArgumentNullException();

            Dictionary<object, object>
                dict = GetDictionary(cc);

            // Each key may be written only once per command context; a second write throws, so
            // DenyOperation called twice in one run, or a second first-time creation for the same
            // key, fails.
            if (dict.ContainsKey(key)) throw new System.NotSupportedException();

            dict[key] = result;
        }

        private static T GetCreateResult<T>(CommandContext cc, object key, System.Func<T> factory)
        {
            if (cc == null) throw new System.ArgumentNullException();

            object res;
            if (GetDictionary(cc).TryGetValue(key, out res)) return (T)res;

            T created = factory();
            // Uses the overload bound to CommandContext.Current rather than cc, so this is only
            // consistent when cc is the current context.
            SetResult(key, created);
            return created;
        }

        private static Dictionary<object, object> GetDictionary(CommandContext cc)
        {
            return (Dictionary<object, object>)cc.Workspace.GetCreate(
                WorkspaceKey, () => new Dictionary<object, object>());
        }


    }
}
