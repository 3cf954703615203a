/*
 * Builds the prefix that tags each log line with a context type, a scope identifier and the main
 * method name, for either a direct call or an HTTP request. The constructors fix these three
 * values through Init. SetLogScopeItems can later attach a source of extra detail. ToString
 * renders the prefix under a shared lock: it includes that detail for the first two renderings, or
 * on every rendering while a debugger is attached, and after that it caches the plain form.
 */
using RALROVO.Core.Rest;
using Microsoft.AspNetCore.Http;
using System;
using System.Threading;

namespace RALROVO.Core.Logging
{
	public class RequestLogScope: LogScope
	{
		/// <summary>
		/// Guards the items source, its use count, the prefix and suffix and the cached string,
		/// which SetLogScopeItems and ToString read and write together.
		/// </summary>
		object m_Lock = new object();

		public HttpContext HttpContext { get; private set; }

		string m_ContextType;
		public string ContextType => m_ContextType;

		string m_ScopeIdentifier;
		public string ScopeIdentifier => m_ScopeIdentifier;

		string m_MainMethodName;
		public string MainMethodName => m_MainMethodName;

		CancellationToken m_OperationAborted;
		public override CancellationToken OperationAborted => m_OperationAborted;

		ILogScopeItems m_LogScopeItems;
		/// <summary>
		/// Counts detailed renderings since the last SetLogScopeItems; when it reaches 2, ToString
		/// falls back to the cached plain string unless a debugger is attached.
		/// </summary>
		int m_LogScopeItemsUsedCount;

		string m_Prefix;
		string m_Suffix;
		string m_PrecomputedToString;

		public RequestLogScope(string mainMethodName, CancellationToken cancellationToken = default) // direct call
		{
			m_OperationAborted = cancellationToken;
			Init("DirectCall", GenerateTraceIdentifier(), mainMethodName);
		}

		public RequestLogScope(HttpContext httpContext, string mainMethodName)
		{
			HttpContext = httpContext;
			m_OperationAborted = httpContext?.RequestAborted ?? default;

			// Colons are removed from the trace identifier, so ab:12 becomes ab12; without an
			// HttpContext a fresh GUID without dashes is used instead.
			string scopeIdentifier = httpContext == null ? GenerateTraceIdentifier() : httpContext.TraceIdentifier?.Replace(":", "");
			var concurrentRequest = httpContext != null && httpContext.Items.TryGetValue(typeof(RequestScope_StartInfo), out var rsiObj) ? rsiObj as RequestScope_StartInfo : null;
			// The concurrency count comes from the start record stored by StatisticsMiddleware and
			// is formatted with two digits, so 3 gives ",concur:03".
			if(concurrentRequest != null)
				scopeIdentifier += $",concur:{concurrentRequest.ConcurrentRequests:00}";

			Init("REQ", scopeIdentifier, mainMethodName);
		}

		private void Init(string contextType, string scopeIdentifier, string mainMethodName)
		{
			m_ContextType = contextType;
			m_ScopeIdentifier = scopeIdentifier;
			m_MainMethodName = mainMethodName;			
		}

		private string ComputeToString(string detail = null)
		{
			// For context REQ, identifier ab12 and method GetUser with no detail this yields
			// "REQ[ab12,GetUser]: ".
			return $"{m_ContextType}[{m_ScopeIdentifier},{m_MainMethodName}{detail}]: ";
		}

		private string GenerateTraceIdentifier()
		{
			return Guid.NewGuid().ToString("N");
		}

		public void SetLogScopeItems(ILogScopeItems logScopeItems, string prefix, string suffix)
		{
			lock(m_Lock)
			{
				m_LogScopeItems = logScopeItems;
				// Resetting the count and clearing the cache lets the new items show in the next
				// two renderings.
				m_LogScopeItemsUsedCount = 0;
				m_PrecomputedToString = null;
				m_Prefix = prefix;
				m_Suffix = suffix;
			}
		}

		public override string ToString()
		{
			lock (m_Lock)
			{
				// try to compute the extra details/messages
				if (m_PrecomputedToString == null)
				{
					if (m_LogScopeItems != null)
					{
						if(m_LogScopeItemsUsedCount < 2 || System.Diagnostics.Debugger.IsAttached)
						{
							// Detailed output is rebuilt on each call and is never cached, so the
							// items are asked again every time.
							m_LogScopeItemsUsedCount++;
							var logScopeItemsTarget = new LogScopeItems();
							m_LogScopeItems.AddLogScopeItems(LogScopeLevel.FullInfo, logScopeItemsTarget);
							return ComputeToString(logScopeItemsTarget.ToString(m_Prefix, m_Suffix));
						}
						// else fallback to the precomputed to string at the bottom
					}
					// Reached with no items or after the second detailed rendering; once cached,
					// later calls return this string until SetLogScopeItems clears it.
					m_PrecomputedToString = ComputeToString();
				}

				return m_PrecomputedToString;
			}
		}
	}
}
