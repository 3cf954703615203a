/*
 * Collects extra statistics messages for a single request in an object stored in HttpContext.Items
 * under the StatMessagesScope type. AddToScope creates that object on first use and appends to its
 * list. GetFromScope only reads, and returns null when nothing was added. Reads and additions
 * through these methods go through one static lock shared by every request.
 */
using RALROVO.Core.Rest;
using Microsoft.AspNetCore.Http;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace RALROVO.StatServer.Shared
{
    public class StatMessagesScope
    {
        /// <summary>
        /// Callers already hold m_Lock; taking it again here works because C# locks are reentrant
        /// on the same thread.
        /// </summary>
        private static StatMessagesScope GetOrCreateScopeObject_Locked(HttpContext httpContext, bool canCreate)
        {
            lock (m_Lock)
            {
                var key = typeof(StatMessagesScope);
                StatMessagesScope scopeObject = null;
                var obj = default(object);
                if (httpContext.Items.TryGetValue(key, out obj))
                {
                    scopeObject = obj as StatMessagesScope;
                }
                else if (canCreate)
                {
                    scopeObject = new StatMessagesScope();
                    httpContext.Items.Add(key, scopeObject);
                }
                else
                {
                    return null;    // No scope object and creation is disallowed
                }

                return scopeObject;
            }
        }

        public static IReadOnlyList<MessageData> GetFromScope(HttpContext httpContext)
        {
            lock (m_Lock)
            {
                var scopeObject = GetOrCreateScopeObject_Locked(httpContext, false);
                // AsReadOnly wraps the live list rather than copying it, so later additions show
                // through the returned view.
                return scopeObject?.m_List.AsReadOnly();
            }
        }

        public static void AddToScope(HttpContext httpContext, MessageData messageData)
        {
            // The single-item and params overloads both forward to the enumerable overload, which
            // does the locking.
            AddToScope(httpContext, (IEnumerable<MessageData>)new MessageData[] { messageData });
        }
        
        public static void AddToScope(HttpContext httpContext, params MessageData[] messageData)
        {
            AddToScope(httpContext, (IEnumerable<MessageData>)messageData);
        }

        public static void AddToScope(HttpContext httpContext, IEnumerable<MessageData> messageDataList)
        {
            lock (m_Lock)
            {
                var scopeObject = GetOrCreateScopeObject_Locked(httpContext, true);
                scopeObject.m_List.AddRange(messageDataList);
            }
        }

        private List<MessageData> m_List = new List<MessageData>();
        /// <summary>
        /// The lock is static, so one lock serializes scope access across all requests.
        /// </summary>
        private static object m_Lock = new object();
        public StatMessagesScope()
        {
        }
    }
}
