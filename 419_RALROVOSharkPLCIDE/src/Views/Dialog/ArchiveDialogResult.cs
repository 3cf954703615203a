/*
 * Carries what the archive dialog produced: the expanded archive file name, the mask, the target
 * folder, the custom name, and the sequence number and width.
 */
using System.IO;

using RALROVO.Core.Utility;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
	public class ArchiveDialogResult
	{
		public string FileName
		{
			get;
			set;
		}

		public string CustomFileName
		{
			get;
			set;
		}

		public string ArchiveMask
		{
			get;
			set;
		}

		public string ArchiveLocation
		{
			get;
			set;
		}

		public int SequenceNumber
		{
			get;
			set;
		}

		public int SequenceDigits
		{
			get;
			set;
		}

		/// <summary>
		/// Recomputed on every read by joining the folder and file name and normalizing the path
		/// with FixPath.
		/// </summary>
		public string FullFileLocation
		{
			get
			{
				string fullPath = Path.Combine(ArchiveLocation, FileName);
				FilePathHelpers.FixPath(ref fullPath);
				return fullPath;
			}

		}

		/// <summary>
		/// The filename parameter is the expanded archive name; the mask arrives separately as
		/// archiveMask.
		/// </summary>
		public ArchiveDialogResult(string filename, string archiveMask, string archiveLocation, string customFileName, int sequenceNumber, int sequenceDigits)
		{
			FileName = filename;
			CustomFileName = customFileName;
			ArchiveMask = archiveMask;
			ArchiveLocation = archiveLocation;
			SequenceNumber = sequenceNumber;
			SequenceDigits = sequenceDigits;
		}
	}
}
