using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using static RALROVO.ApplicationModel.Infrastructure.RC;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
    /// <summary>
    /// Steps of the HMI definition commands (export the definition files, show the preview): the
    /// targets (terminals), then each module registers the definition files it generated for a
    /// target (kind, e.g. "TextMenu" → file path), then save/build/deploy, then the files are
    /// exported or shown. The data pass through one dictionary in the current command context's
    /// workspace, as in <see cref="AddNewHmiTemplateCommandContract"/>.
    /// </summary>
    public static class HmiDefinitionPathLogicCommandContract
    {
        #region rendezvous

        /// <summary>Event fired when target elements were determined.</summary>
        public static readonly Rendezvous TargetsDetermined = RC.Get("TargetsDetermined");

        /// <summary>Event fired when the modules register the definition file paths of each target.</summary>
        public static readonly Rendezvous GetMenuPaths = RC.Get("GetMenuPaths");

        /// <summary>Event fired when the solution is saved, built and the targets deployed.</summary>
        public static readonly Rendezvous SaveAndBuild = RC.Get("SaveAndBuild");

        /// <summary>Event fired when the definition files are copied to the folder the user picks.</summary>
        public static readonly Rendezvous ExportDefinition = RC.Get("ExportDefinition");

        /// <summary>Event fired when the definition files are handed to the preview viewer.</summary>
        public static readonly Rendezvous ProcessPaths = RC.Get("ProcessPaths");

        #endregion

        #region workspace keys

        private const string WorkspaceKey = "RALROVO.SharkPLC.IDE.Definitions.Commands.HmiDefinitionPathLogicCommandContract";

        private const string TargetsKey = "Targets";
        private const string MenuPathsKey = "MenuPaths";
        private const string IsAllowedKey = "IsAllowedKey";

        #endregion

        #region setters

        public static void SetTargets(IEnumerable<Item> targets)
        {
            SetResult(CommandContext.Current, TargetsKey, targets);
        }

        /// <summary>Registers a definition file of the target under its kind (a later one of the same kind replaces it).</summary>
        public static void SetMenuPathForTarget(Item target, string path, string kind)
        {
            var paths = GetMenuPathsDictionary(CommandContext.Current);
            if (!paths.TryGetValue(target, out var forTarget))
                paths[target] = forTarget = new Dictionary<string, string>();
            forTarget[kind] = path;
        }

        /// <summary>Only writes when still allowed, so repeated denials do not hit the write-once rule.</summary>
        public static void DenyOperation()
        {
            if (IsOperationAllowed())
                SetResult(CommandContext.Current, IsAllowedKey, false);
        }

        #endregion

        #region getters

        public static IEnumerable<Item> GetTargets()
        {
            return TryGetResult(CommandContext.Current, TargetsKey, Enumerable.Empty<Item>());
        }

        /// <summary>The target's definition files: kind → file path; empty when none was registered.</summary>
        public static IEnumerable<KeyValuePair<string, string>> GetMenuPathsForTarget(Item target)
        {
            return GetMenuPathsDictionary(CommandContext.Current).TryGetValue(target, out var forTarget)
                ? forTarget.ToArray()
                : new KeyValuePair<string, string>[0];
        }

        public static bool IsOperationAllowed()
        {
            return TryGetResult(CommandContext.Current, IsAllowedKey, defaultResult: true);
        }

        #endregion

        #region generic setters and getters

        private static void SetResult<T>(CommandContext cc, object key, T result)
        {
            if (result == null || cc == null || key == null)
                throw new System.ArgumentNullException();

            var results = GetDictionary(cc);
            if (results.ContainsKey(key))
                throw new System.NotSupportedException();
            results[key] = result;
        }

        private static T TryGetResult<T>(CommandContext cc, object key, T defaultResult = default(T))
        {
            if (cc == null)
                throw new System.ArgumentNullException();

            var results = GetDictionary(cc);
            if (results.TryGetValue(key, out var result))
                return (T)result;

            return defaultResult;
        }

        private static Dictionary<Item, Dictionary<string, string>> GetMenuPathsDictionary(CommandContext cc)
        {
            if (cc == null)
                throw new System.ArgumentNullException();

            var results = GetDictionary(cc);
            if (!results.TryGetValue(MenuPathsKey, out var paths))
                results[MenuPathsKey] = paths = new Dictionary<Item, Dictionary<string, string>>();
            return (Dictionary<Item, Dictionary<string, string>>)paths;
        }

        private static Dictionary<object, object> GetDictionary(CommandContext cc)
        {
            return (Dictionary<object, object>)((IDictionary<string, object>)cc.Workspace).GetCreate<string, object>(WorkspaceKey, () => new Dictionary<object, object>());
        }

        #endregion
    }
}
