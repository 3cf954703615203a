/*
 * Holds one segment's size and formats it culture-invariantly for display.
 */
using System.Globalization;

namespace RALROVO.Db.Server.Infrastructure.FileBackend
{
	internal struct SegmentInfo
	{
		public long Size;

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "Size: {0}", this.Size);
		}
	}
}
