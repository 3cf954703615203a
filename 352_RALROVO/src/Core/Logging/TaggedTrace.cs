using System;
using System.Linq;
using RALROVO.Core.Extensions;
using RALROVO.ApplicationModel.Definitions.Events;

namespace RALROVO.Core.Logging
{
	/// <summary>
	/// Publishes trace entries on the raw trace application event.
	/// </summary>
	public static class TaggedTrace
	{
		/// <summary>
		/// Publishes a trace entry on the raw trace application event.
		/// </summary>
		/// <typeparam name="Tcontent">Type of the content</typeparam>
		/// <param name="source">entry producer</param>
		/// <param name="content">content of the entry</param>
		/// <param name="tags">tags assigned to the entry</param>
		public static void Publish<Tcontent>(object source, Tcontent content, params TraceTags[] tags)
		{
			// The entry is published typed as the base TraceEntry, so subscribers receive every
			// content type on one event.
			ApplicationEvents.TraceRawEvent.Publish<TraceEntry>(TraceEntry.Create(source, content, tags));
		}
		
		/// <summary>
		/// Forks a trace entry.
		/// </summary>
		/// <typeparam name="Tcontent">Type of the new content</typeparam>
		/// <param name="entry">entry to fork from</param>
		/// <param name="newcontent">new content of the forked entry</param>
		public static void Publish<Tcontent>(TraceEntry entry, Tcontent newcontent)
		{
			// The cast requires the original entry to carry content of type Tcontent; otherwise it
			// throws InvalidCastException. Source and tags are kept, so the fork reaches the same
			// filters.
			ApplicationEvents.TraceRawEvent.Publish<TraceEntry>(TraceEntry.Create(entry.Source, newcontent, ((TraceEntry<Tcontent>)entry).Formatter, entry.TraceTags));
		}
	}
}
