/*
 * Trace entry with typed content. ToString renders the content through Formatter, which defaults
 * to the content's own ToString unless the four-argument constructor supplies one.
 */
using System;


namespace RALROVO.Core.Logging
{
	public class TraceEntry<T> : TraceEntry
	{
		internal readonly Func<T, string> Formatter = x => x.ToString();

		public readonly T Content;

		protected internal TraceEntry(object source, T content, TraceTags tags)
			: base(source, tags)
		{
			Content = content;
		}

		protected internal TraceEntry(object source, T content, Func<T, string> formatter, TraceTags tags)
			: base(source, tags)
		{
			Formatter = formatter;
			Content = content;
		}

		public override string ToString()
		{
			return Formatter(Content);
		}
	}
}
