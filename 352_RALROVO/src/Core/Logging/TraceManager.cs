using System.Collections.Generic;
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using RALROVO.Core.Extensions;

namespace RALROVO.Core.Logging
{
	public static class TraceManager
	{
		/// <summary>
		/// Plain dictionaries; each is locked on itself while it is read or filled, so access from
		/// several threads at once is guarded.
		/// </summary>
		private static readonly Dictionary<TraceKey, RalrovoTraceSource> m_TraceCache = new Dictionary<TraceKey, RalrovoTraceSource>();
		private static readonly Dictionary<TraceTags, RalrovoTraceSource> m_TaggedTraceCache = new Dictionary<TraceTags, RalrovoTraceSource>();
		/// <summary>
		/// Shared sink that every tagged source forwards to; listeners attach here and filter by
		/// the thread's current tags.
		/// </summary>
		public static readonly RalrovoTraceSource TaggedTrace = new RalrovoTraceSource("tagged_trace");

		/// <summary>
		/// Gets the cached instance of RalrovoTraceSource, creating it on first use.
		/// </summary>
		public static RalrovoTraceSource Get(string id, string subid)
		{
			return Get(TraceKey.Create(id, subid));
		}
		/// <summary>
		/// Gets the cached instance of RalrovoTraceSource, creating it on first use.
		/// </summary>
		public static RalrovoTraceSource Get(TraceKey key)
		{
			lock (m_TraceCache)
			{
				return m_TraceCache.GetCreate(key, () => new RalrovoTraceSource(key.Item1 + ":" + key.Item2));
			}
		}

		/// <summary>
		/// Gets the cached instance of RalrovoTraceSource, creating it on first use.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static RalrovoTraceSource Get(TraceTags tags)
		{
			return GetTagged(tags, Assembly.GetCallingAssembly());
		}

		private static RalrovoTraceSource GetTagged(TraceTags tags, Assembly callingAssembly)
		{
			// The calling assembly's full name is added as a tag, so identical tags asked for from
			// two assemblies yield two separate cached sources.
			var caller = callingAssembly.FullName;
			tags = tags.UnionWith(caller);
			// The cache key includes the assembly tag, so repeated calls from one assembly return
			// the same source.
			lock (m_TaggedTraceCache)
			{
				return m_TaggedTraceCache.GetCreate(tags, () => new TaggedTraceSource(tags, TaggedTrace));
			}
		}


		/// <summary>
		/// Gets the cached instance of RalrovoTraceSource, creating it on first use.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static RalrovoTraceSource Get(Type sourceType, TraceTags tags)
		{
			// Type overloads add the type's full name before the assembly name is added in
			// GetTagged.
			return GetTagged(tags.UnionWith(sourceType.FullName), Assembly.GetCallingAssembly());
		}

		/// <summary>
		/// Gets the cached instance of RalrovoTraceSource, creating it on first use.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static RalrovoTraceSource Get(Type sourceType, params string[] tags)
		{
			return GetTagged(TraceTags.Create(tags).UnionWith(sourceType.FullName), Assembly.GetCallingAssembly());
		}

		/// <summary>
		/// Gets the cached instance of RalrovoTraceSource, creating it on first use.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static RalrovoTraceSource Get(params string[] tags)
		{
			return GetTagged(TraceTags.Create(tags), Assembly.GetCallingAssembly());
		}
	}
}
