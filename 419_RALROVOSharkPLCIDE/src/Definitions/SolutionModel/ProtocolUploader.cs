using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Drivers.SscpParser;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
	public class UploadFile
	{
		public string RemotePath;
		public string RemoteName;
		public string LocalName;

		public UploadFile(string remotePath, string remoteName, string localName)
		{
			RemotePath = remotePath;
			RemoteName = remoteName;
			LocalName = localName;
		}
	}
	/// <summary>
	/// Plain data bag filled by the caller and passed to an uploader.
	/// </summary>
	public class UploadFileParameters
	{
		// device to upload to
		public Item Device;
		// upload these files
		public UploadFile[] Files;
		// delete all files in these directories
		public KnownDirectoryId[] DeleteDirectoryIds;
		// if true, restart PLC after upload
		public bool RestartAfterUpload;
		// cancellation token
		public CancellationToken CT;
	}
	public class ClearDirectoryParameters
	{
		// device to clear file at
		public Item Device;
		// delete all files in this directory ids
		public KnownDirectoryId[] DirectoryIds;
		// if true, restart PLC after delete
		public bool RestartAfterDelete;
	}
	/// <summary>
	/// Every subclass is exported to MEF; the matching uploader is picked through
	/// SupportedCoProtocols.
	/// </summary>
	[InheritedExport]
	public abstract class ProtocolUploader
	{
		public abstract IEnumerable<Protocol> SupportedCoProtocols { get; }

		/// <summary>
		/// Result is reported as an error code rather than by throwing.
		/// </summary>
		public abstract ErrorCodes UploadFiles(UploadFileParameters param);
		public abstract ErrorCodes ClearDirectory(ClearDirectoryParameters param);

	}
}
