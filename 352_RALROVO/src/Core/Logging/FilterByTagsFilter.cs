/*
 * Decides whether a trace event passes by testing the tags that TaggedTraceSource stored in its
 * thread-static Current against required tag sets. When Current is null, the event passes in both
 * modes.
 */
using System;
using System.Diagnostics;
using System.Linq;
using RALROVO.Core.Extensions;

namespace RALROVO.Core.Logging
{
	public class FilterByTagsFilter : TraceFilter
	{
		private readonly TraceTags m_Tags;
		private readonly TraceTags[] m_TagSets;
		private static char[] m_SplitSet = new[] { ' ', '\n', '\t', '\r' };

		public FilterByTagsFilter(params string[] tags)
		{
			m_Tags = TraceTags.Create(tags);
		}

		public FilterByTagsFilter(string tags)
		{
			// Example: "build errors|search" yields {build, errors} and {search}, so an event
			// passes when Current holds both build and errors, or holds search.
			m_TagSets = tags.Split('|').Select(tt => TraceTags.Create(tt.Split(m_SplitSet, StringSplitOptions.RemoveEmptyEntries))).ToArray();
		}

		public override bool ShouldTrace(TraceEventCache cache, string source, TraceEventType eventType, int id, string formatOrMessage, object[] args, object data1, object[] data)
		{
			if (m_TagSets != null)
			{
				if (TaggedTraceSource.Current != null)
				{
					return m_TagSets.Any(x => TaggedTraceSource.Current.IsSupersetOf(x));
				}
				return true;
			}
			else
			{
				return TaggedTraceSource.Current == null || TaggedTraceSource.Current.IsSupersetOf(m_Tags);
			}
		}
	}
}
