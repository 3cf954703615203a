using System.Collections.Concurrent;
using System.Linq;
using System.Threading;

namespace RALROVO.ApplicationModel.Infrastructure.Document
{
    /// <summary>
    /// Provides a container that flows with asynchronous / synchronous execution paths.
    /// </summary>
    public static class CallContext
    {
        /// <summary>
        /// One AsyncLocal per name, created on first SetData and never removed, so values flow with
        /// the async path while names persist for the process.
        /// </summary>
        private static ConcurrentDictionary<string, AsyncLocal<object>> state = new ConcurrentDictionary<string, AsyncLocal<object>>();

        /// <summary>
        /// Stores a given object and associates it with the specified name.
        /// </summary>
        /// <param name="name">The name with which to associate the new item in the call context.</param>
        /// <param name="data">The object to store in the call context.</param>
        public static void SetData(string name, object data) =>
            state.GetOrAdd(name, _ => new AsyncLocal<object>()).Value = data;

        /// <summary>
        /// Retrieves an object with the specified name from the <see cref="CallContext"/>.
        /// </summary>
        /// <param name="name">The name of the item in the call context.</param>
        /// <returns>The object in the call context associated with the specified name, or <see langword="null"/> if not found.</returns>
        public static object GetData(string name) =>
            state.TryGetValue(name, out AsyncLocal<object> data) ? data.Value : null;

        /// <summary>
        /// Only clears the value in the current flow; the name's slot remains in the dictionary.
        /// </summary>
        internal static void FreeNamedDataSlot(string name) =>
            SetData(name, null);
    }
}
