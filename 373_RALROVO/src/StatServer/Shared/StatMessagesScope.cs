/*
 * Collects extra statistics messages per request in a list stored in HttpContext.Items under its
 * own type, so code handling a request can add messages that FinalizeCall later appends. One
 * static lock serialises all access across requests. Adding creates the scope on first use, while
 * reading never creates it and returns null when nothing was added.
 */
using Microsoft.AspNetCore.Http;
using System.Collections.Generic;

namespace RALROVO.StatServer.Shared
{
	public class StatMessagesScope
	{
		public StatMessagesScope()
		{ }		

		List<MessageData> m_List = new List<MessageData>();

		private static object m_Lock = new object();

		/// <summary>
		/// Called only while m_Lock is already held; C# lock is re-entrant on the same thread, so
		/// the nested lock does not deadlock.
		/// </summary>
		private static StatMessagesScope GetOrCreateScopeObject_Locked(HttpContext httpContext, bool canCreate)
		{
			lock(m_Lock)
			{
				StatMessagesScope response = null;
				if (httpContext.Items.TryGetValue(typeof(StatMessagesScope), out var obj))
				{
					response = obj as StatMessagesScope;
				}
				else
				{
					if (!canCreate)
						return null;
					response = new StatMessagesScope();
					httpContext.Items.Add(typeof(StatMessagesScope), response);
				}
				return response;
			}
		}
		
		public static IReadOnlyList<MessageData> GetFromScope(HttpContext httpContext)
		{
			lock (m_Lock)
			{
				var scope = GetOrCreateScopeObject_Locked(httpContext, false);
				// The read-only view wraps the live list, so messages added later still show
				// through it.
				return scope == null ? null : scope.m_List.AsReadOnly();
			}
		}
		
		public static void AddToScope(HttpContext httpContext, MessageData messageData)
		{
			AddToScope(httpContext, new[] { messageData });
		}

		/// <summary>
		/// The cast selects the IEnumerable overload instead of calling this params overload again.
		/// </summary>
		public static void AddToScope(HttpContext httpContext, params MessageData[] messageData)
		{
			AddToScope(httpContext, (IEnumerable<MessageData>)messageData);
		}

		public static void AddToScope(HttpContext httpContext, IEnumerable<MessageData> messageDataList)
		{
			lock (m_Lock)
			{
				GetOrCreateScopeObject_Locked(httpContext, true).m_List.AddRange(messageDataList);
			}
		}
	}
}
