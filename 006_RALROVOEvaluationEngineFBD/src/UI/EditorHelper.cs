using System.Resources;
using System.Collections;

namespace RALROVO.EvaluationEngine.FBD.UI
{
    /// <summary>
    /// This helper class can be used by editors to create descriptions for editors.
    /// </summary>
    public abstract class EditorHelper
    {
        /// <summary>
        /// This helper class tries to get a terminal description from the <see cref="ResourceManager"/>
        /// and caches this string.
        /// </summary>
        /// <param name="string_cache">A cache of strings (essentially the member of the derived editor class).</param>
        /// <param name="terminal_name">The terminal name to search for.</param>
        /// <param name="resource_manager">The linked resource manager (from the derived editor class).</param>
        public static string GetTerminalDescription(Hashtable string_cache, 
            string terminal_name, ResourceManager resource_manager)
        {
            // With no cache or resource manager there is nothing to look up or keep, so the result
            // is an empty string.
            if (string_cache == null || resource_manager == null)
            {
                return "";
            }
            // A key that is missing, or whose entry is not a string, counts as a miss. A
            // non-string entry would make the Add below throw on the duplicate key.
            if ((string_cache[terminal_name] as string) == null)
            {
                string description = null;
                try
                {
                    description = resource_manager.GetString(terminal_name);
                }
                catch { }
                // Missing resources are cached as an empty string, so each lookup is attempted
                // only once per terminal name.
                if (description == null) description = "";
                // Hashtable is not synchronized for writers. Two threads missing on the same name
                // can both reach this Add, and the second one throws.
                string_cache.Add(terminal_name, description);
            }
            return (string_cache[terminal_name] as string);
        }
    }
}
