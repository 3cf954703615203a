using System.Collections.Generic;
using System;
using System.Reflection;
using RALROVO.Core.Extensions;

namespace RALROVO.Core.Logging
{
	public static class TraceManager
	{
		/// <summary>
		/// Plain dictionaries with no locking, so access from several threads at once is not
		/// guarded.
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
			return m_TraceCache.GetCreate(key, () => new RalrovoTraceSource(key.Item1 + ":" + key.Item2));
		}

		/// <summary>
		/// Gets the cached instance of RalrovoTraceSource, creating it on first use.
		/// </summary>
		public static RalrovoTraceSource Get(TraceTags tags)
		{
			// The calling assembly's full name is added as a tag, so identical tags asked for from
			// two assemblies yield two separate cached sources.
			var caller = Assembly.GetCallingAssembly().FullName;
			tags = tags.UnionWith(caller);
			// The cache key includes the assembly tag, so repeated calls from one assembly return
			// the same source.
			return m_TaggedTraceCache.GetCreate(tags, () => new TaggedTraceSource(tags, TaggedTrace));
		}


		/// <summary>
		/// Gets the cached instance of RalrovoTraceSource, creating it on first use.
		/// </summary>
		public static RalrovoTraceSource Get(Type sourceType, TraceTags tags)
		{
			// Type overloads add the type's full name before the assembly name is added in
			// Get(TraceTags).
			return Get(tags.UnionWith(sourceType.FullName));
		}

		/// <summary>
		/// Gets the cached instance of RalrovoTraceSource, creating it on first use.
		/// </summary>
		public static RalrovoTraceSource Get(Type sourceType, params string[] tags)
		{
			return Get(TraceTags.Create(tags).UnionWith(sourceType.FullName));
		}

		/// <summary>
		/// Gets the cached instance of RalrovoTraceSource, creating it on first use.
		/// </summary>
		public static RalrovoTraceSource Get(params string[] tags)
		{
			return Get(TraceTags.Create(tags));
		}
	}
}
