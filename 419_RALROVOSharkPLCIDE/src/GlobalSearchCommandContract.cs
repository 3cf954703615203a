/*
 * Shares the state of a global search between its stages through a dictionary in the current
 * command context's workspace. SearchInfo, SearchScope and Results are kept there under fixed
 * string keys. The rendezvous fields, suffixed 0 to 4, name the dialog, scope, scope-check, search
 * and show stages.
 */
using System.Collections.Generic;

using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.SharkPLC.IDE.Infrastructure.HelperStructures;
using RALROVO.ApplicationModel.Infrastructure.Document;

using RALROVO.Core.Extensions; // for Dictionary (GetCreate)

namespace 
    RALROVO.SharkPLC.IDE.Definitions.Commands
{
    public static class GlobalSearchCommandContract
    {
         #region Workspace

        private const string WorkspaceKey = nameof(GlobalSearchCommandContract);

        private const string Key0 = "Info";
        private const string Key1 = "Projects";
        private const string Key2 = "Results";

        /// <summary>
        /// Every access goes through CommandContext.Current, so reads and writes apply to whichever
        /// context is current at the time.
        /// </summary>
        static Dictionary<string, object> GetWorskpace()
        {
            return (Dictionary<string, object>)CommandContext.Current.Workspace.GetCreate(
                WorkspaceKey, () => new Dictionary<string, object>());
        }

        public static GlobalSearchInfo SearchInfo
        {
            get
            {
                // Returns null until a value is set; the setter replaces any earlier value instead
                // of throwing.
                if (!GetWorskpace().ContainsKey(Key0))
                    return null;
                return (GlobalSearchInfo)(GetWorskpace()[Key0]);
            }
            set
            {
                GetWorskpace()[Key0] = value;
            }
        }

        public static HashSet<Item> SearchScope
        {
            get
            {
                // Created empty on first read and then returned as the same instance, so callers
                // fill it in place.
                if (!GetWorskpace().ContainsKey(Key1))
                    GetWorskpace().Add(Key1, new HashSet<Item>());
                return (HashSet<Item>)(GetWorskpace()[Key1]);
            }
        }

        public static List<GlobalSearchResult> Results
        {
            get
            {
                // Also created on first read; stages add matches to this list directly because the
                // property has no setter.
                if (!GetWorskpace().ContainsKey(Key2))
                    GetWorskpace().Add(Key2, new List<GlobalSearchResult>());
                return (List<GlobalSearchResult>)(GetWorskpace()[Key2]);
            }
        }

        #endregion Workspace

        static readonly object DefaultKey = new object();

        public static readonly RC.Rendezvous Dialog_0 = RC.Get("Dialog_0");
        public static readonly RC.Rendezvous Scope_1 = RC.Get("Scope_1");
        public static readonly RC.Rendezvous ScopeCheck_2 = RC.Get("ScopeCheck_2");
        public static readonly RC.Rendezvous Search_3 = RC.Get("Search_3");

        public static readonly RC.Rendezvous Show_4 = RC.Get("Show_4");
    }
}
