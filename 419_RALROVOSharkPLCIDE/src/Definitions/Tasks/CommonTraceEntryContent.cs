using System.IO;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
	/// <summary>
	/// Trace entry standard content, should be used within trace entries for document export and compile tasks
	/// </summary>
	public sealed class CommonTraceEntryContent
	{
		/// <summary>
		/// Reference of object (item) which is source of the trace entry,
		/// for compile jobs the source is usually string containing message with details
		/// </summary>
		public object Item { get; set; }

		/// <summary>
		/// Trace entry may consists of multiple messages, this member
		/// contains references/strings of these messages
		/// </summary>
		public object[] SubItems { get; set; }

		/// <summary>
		/// The category of code source for which trace entry was written
		/// It can be a filename of project, resource, or some other code source unit
		/// This property should contain null if category cannot be determined or cannot be used
		/// </summary>
		public string Category { get; set; }

		/// <summary>
		/// Message with trace entry details, item should be a string if this member has a value
		/// </summary>
		public string Message { get; set; }

		/// <summary>
		/// Full filepath of trace entry which contains this trace entry content
		/// </summary>
		public FileInfo File { get; set; }

		/// <summary>
		/// Line number of trace entry within the <see cref="File"/> 
		/// or trace entry generator source file
		/// </summary>
		public int Line { get; set; }

		/// <summary>
		/// Column number of trace entry within the <see cref="File"/> 
		/// or trace entry generator source file
		/// </summary>
		public int Column { get; set; }

		/// <summary>
		/// Code of message of the trace entry, allows to associate the trace entry with message catalogue
		/// </summary>
		public int Code { get; set; }
	}
}
