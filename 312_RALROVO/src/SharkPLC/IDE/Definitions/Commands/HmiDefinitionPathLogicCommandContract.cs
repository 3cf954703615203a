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
    /// exported or shown. The data pass through the current command context's workspace.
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

        private const string WorkspaceKey = "RALROVO.SharkPLC.IDE.Definitions.Commands.HmiDefinitionPathLogicCommandContract";

        /// <summary>What the steps of one command pass on.</summary>
        private sealed class State
        {
            public IEnumerable<Item> Targets = Enumerable.Empty<Item>();
            public readonly Dictionary<Item, Dictionary<string, string>> MenuPaths = new Dictionary<Item, Dictionary<string, string>>();
            public bool IsAllowed = true;
        }

        private static State Current => (State)((IDictionary<string, object>)CommandContext.Current.Workspace).GetCreate<string, object>(WorkspaceKey, () => new State());

        public static void SetTargets(IEnumerable<Item> targets)
        {
            Current.Targets = targets;
        }

        /// <summary>Registers a definition file of the target under its kind (a later one of the same kind replaces it).</summary>
        public static void SetMenuPathForTarget(Item target, string path, string kind)
        {
            var paths = Current.MenuPaths;
            if (!paths.TryGetValue(target, out var forTarget))
                paths[target] = forTarget = new Dictionary<string, string>();
            forTarget[kind] = path;
        }

        public static void DenyOperation()
        {
            Current.IsAllowed = false;
        }

        public static IEnumerable<Item> GetTargets()
        {
            return Current.Targets;
        }

        /// <summary>The target's definition files: kind → file path; empty when none was registered.</summary>
        public static IEnumerable<KeyValuePair<string, string>> GetMenuPathsForTarget(Item target)
        {
            return Current.MenuPaths.TryGetValue(target, out var forTarget)
                ? forTarget.ToArray()
                : new KeyValuePair<string, string>[0];
        }

        public static bool IsOperationAllowed()
        {
            return Current.IsAllowed;
        }
    }
}
