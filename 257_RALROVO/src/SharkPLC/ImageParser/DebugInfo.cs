/*
 * Immutable record tying a point to a source file section, a line and an offset.
 */
namespace RALROVO.SharkPLC.ImageParser
{
	public struct DebugInfo
	{
		public readonly SourceFileSection File;
		public readonly int Line;
		public readonly int Offset;

		internal DebugInfo(SourceFileSection file, int line, int offset)
		{
			this.File = file;
			this.Line = line;
			this.Offset = offset;
		}
	}
}
