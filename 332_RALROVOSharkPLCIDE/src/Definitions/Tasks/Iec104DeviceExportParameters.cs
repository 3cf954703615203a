/*
 * Carries the device item, target file and CSV layout choices into the device export task.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks {
	public struct Iec104DeviceExportParameters {
		public Item Device;
		public string Path;
		public char ColumnSeparator;
		public bool IncludeHeader;
		public bool IncludeFooter;
	}
}
