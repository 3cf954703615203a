/*
 * Base of every trace entry: holds the producer and the merged tag set, plus a discard flag that
 * any thread may set and read.
 */
using System;
using System.Threading;

namespace RALROVO.Core.Logging
{
	public abstract class TraceEntry
	{
		private int m_IsDiscarded;

		public bool IsDiscarded
		{
			get { return m_IsDiscarded != 0; }
		}

		protected TraceEntry(object source, TraceTags tags)
		{
			TraceTags = tags;
			Source = source;
		}

		public void Discard()
		{
			// Interlocked makes the write atomic. Nothing here resets the flag, so it only moves
			// from 0 to 1.
			Interlocked.Exchange(ref m_IsDiscarded, 1);
		}

		public readonly TraceTags TraceTags;
		public readonly object Source;

		public static TraceEntry<T> Create<T>(object source, T content, params TraceTags[] tags)
		{
			// Union of no sets returns TraceTags.Empty, and a single set is used as is, without a
			// copy.
			return new TraceEntry<T>(source, content, TraceTags.Union( tags));
		}

		public static TraceEntry<T> Create<T>(object source, T content, Func<T, string> formatter, params TraceTags[] tags)
		{
			return new TraceEntry<T>(source, content, formatter, TraceTags.Union( tags));
		}

	}
}
