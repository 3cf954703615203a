/*
 * Wraps another trace source. Each trace call first stores this wrapper's tags in the
 * thread-static Current, then forwards the same arguments to the target, so FilterByTagsFilter can
 * read the tags of the event being traced.
 */
using System;
using System.Diagnostics;

namespace RALROVO.Core.Logging
{
	internal class TaggedTraceSource : RalrovoTraceSource
	{
		/// <summary>
		/// ThreadStatic gives each thread its own value, so traces on different threads do not
		/// overwrite each other's tags. The value stays set after a call returns.
		/// </summary>
		[ThreadStatic] public static TraceTags Current;

		private readonly TraceTags m_Tags;
		private readonly RalrovoTraceSource m_Target;
		
		public TaggedTraceSource(TraceTags tags, RalrovoTraceSource target)
			: base("tagged_trace", SourceLevels.All)
		{
			m_Tags = tags;
			m_Target = target;
		}

		public override void TraceEvent(TraceEventType eventType, int id)
		{
			// This assignment must come before forwarding, so that anything reading Current during
			// the target's call sees these tags.
			Current = m_Tags;
			m_Target.TraceEvent(eventType, id);
		}

		public override void TraceEvent(TraceEventType eventType, int id, string format, params object[] args)
		{
			Current = m_Tags;
			m_Target.TraceEvent(eventType, id, format, args);
		}

		public override void TraceEvent(TraceEventType eventType, int id, string message)
		{
			Current = m_Tags;
			m_Target.TraceEvent(eventType, id, message);
		}

		public override void TraceInformation(string format, params object[] args)
		{
			Current = m_Tags;
			m_Target.TraceInformation(format, args);
		}

		public override void TraceInformation(string message)
		{
			Current = m_Tags;
			m_Target.TraceInformation(message);
		}
	}
}
