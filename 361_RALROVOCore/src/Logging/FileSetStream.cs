/*
 * Writes log data into a fixed ring of numbered files and moves to the next file when the caller
 * finds the current one full. The constructor splits the requested name into directory, base name
 * and extension, with fallbacks. InitializeFileSet then builds the numbered names, picks the
 * highest-numbered existing file and opens it for append, and MaxQuotaSize sets the byte limit
 * that IsOverQuota checks. Callers write through the Stream overrides, which act only on the
 * current file, check IsOverQuota and call ShiftFiles to rotate. Errors are swallowed throughout,
 * so a failed open leaves the stream writing nothing.
 */
using System;
using System.IO;

namespace RALROVO.Core.Logging
{
	/// <summary>
	/// Stream supporting access to a circular set of
	/// files with fixed quota and configurable number of files
	/// </summary>
	internal class FileSetStream : Stream
	{
		/// <summary>
		/// Holds one file name in the set together with its open stream, if any, and the byte count
		/// used for the quota check.
		/// </summary>
		private class FileItem {
			private string m_FileName;
			private FileStream m_FS;
			private long m_DataWritten;
			internal FileItem(string fileName) {
				m_FileName = fileName;
			}

			internal string FileName {
				get { return m_FileName; }
			}

			internal FileStream FileStream {
				get { return m_FS; }
			}

			internal long DataWritten {
				get { return m_DataWritten; }
				set { m_DataWritten = value; }
			}

			internal void OpenFile(bool append) {
				try {
					m_FS = new FileStream(m_FileName, append ? FileMode.Append : FileMode.Create);
					// In append mode Position starts at the end of the existing file, so bytes
					// written in earlier runs count toward the quota.
					m_DataWritten = m_FS.Position;
				}
				catch (Exception) {
					// A failed open leaves m_FS null, which the stream overrides treat as having
					// nothing to write to.
					m_FS = null;
				}
			}

			internal void CloseFile() {
				try {
					if (m_FS != null) m_FS.Close();
				}
				catch (Exception) {
				}
				finally {
				    m_FS = null;
				}
			}

		}

		private string m_FilePath;
		private string m_FileBase;
		private string m_FileExt;

		private FileItem[] m_FileSet;
		private long m_FileQuota;
		private int m_CurrentFile; //index to current file in file set

		internal FileSetStream(string fileName, string defaultName)
		{
			try
			{
				m_FilePath = Path.GetDirectoryName(fileName);
				m_FileBase = Path.GetFileNameWithoutExtension(fileName);
				m_FileExt = Path.GetExtension(fileName);

				// Without a directory the application base directory is used, without a base name
				// the one taken from defaultName, and without an extension ".log".
				if (string.IsNullOrEmpty(m_FilePath))
				{
					m_FilePath = AppDomain.CurrentDomain.BaseDirectory;
				}
				if (string.IsNullOrEmpty(m_FileBase))
				{
					m_FileBase = Path.GetFileNameWithoutExtension(defaultName);
				}
				if (string.IsNullOrEmpty(m_FileExt))
				{
					m_FileExt = ".log";
				}
			}
			catch (Exception)
			{
			}
		}		

		internal void InitializeFileSet(int fileCount)
		{
			try
			{
				if (fileCount < 2) fileCount = 2;
				if (fileCount > 100) fileCount = 100;
				// Sets how many digits the index gets: 10 files gives pad 2, so names run from
				// base_00.log to base_09.log, and 100 files gives pad 3.
				int pad = fileCount >= 100 ? 3 : fileCount >= 10 ? 2 : 1;

				m_FileSet = new FileItem[fileCount];
				for (int i = 0; i < m_FileSet.Length; i++)
				{
					string fileName = string.Format("{0}_{1}{2}", m_FileBase, i.ToString().PadLeft(pad, '0'), m_FileExt);
					m_FileSet[i] = new FileItem(Path.Combine(m_FilePath, fileName));
				}
				m_CurrentFile = 0;
				//detect current file in file set
				for (int i = 0; i < m_FileSet.Length; i++)
				{
					// The last index whose file exists wins, so after a restart writing resumes in
					// the highest-numbered file found.
					if (File.Exists(m_FileSet[i].FileName)) m_CurrentFile = i;
				}
				m_FileSet[m_CurrentFile].OpenFile(true);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Null until InitializeFileSet has built the set.
		/// </summary>
		private FileItem CurrentItem {
			get {
				return (this.m_FileSet == null || this.m_CurrentFile >= this.m_FileSet.Length) ? null : this.m_FileSet[this.m_CurrentFile];
			}
		}

		internal long MaxQuotaSize
		{
			set
			{
				// Until this is set the quota is 0, and IsOverQuota reports true for any current
				// item.
				this.m_FileQuota = value; //in bytes
			}
		}

		public void ShiftFiles()
		{
			try {
				m_FileSet[m_CurrentFile].CloseFile();
				// When the last slot is full, every file moves down one index and slot 0's content
				// is dropped. With three files, base_0 is deleted, base_1 becomes base_0, base_2
				// becomes base_1, and the last slot is reopened empty.
				if (m_CurrentFile == m_FileSet.Length - 1) {
					//reached last file in set
					//move them one index down
					for (int i = 1; i < m_FileSet.Length; i++) {
						int j = i - 1;
						try {
							File.Delete(m_FileSet[j].FileName);
						}
						catch (Exception) {
						}
						try {
							File.Move(m_FileSet[i].FileName, m_FileSet[j].FileName);
						}
						catch (Exception) {
						}
					}
				}
				else {
					m_CurrentFile++;
				}
				// Opened with FileMode.Create, so any old content in the next slot is discarded
				// before the slot is reused.
				m_FileSet[m_CurrentFile].OpenFile(false);
			}
			catch (Exception) {
			}
		}

		public bool IsOverQuota
		{
			get
			{
				var fi = CurrentItem;
				return (fi != null) && (fi.DataWritten >= m_FileQuota);
			}
		}

		#region Overrides
		public override bool CanSeek
		{
			get
			{
				try
				{
					var fi = CurrentItem;
					return (fi != null) && (fi.FileStream != null) ? fi.FileStream.CanSeek : false;				
				}
				catch (Exception)
				{
					return false;
				}
			}
		}

		public override bool CanRead
		{
			get
			{
                try
                {
                    var cequals = CurrentItem;
                    return cequals != null && cequals.FileStream != null && cequals.FileStream.CanRead;
				}
				catch (Exception)
				{
					return false;
				}
			}
		}

		public override bool CanWrite
		{
			get
			{
				try
				{
					return CurrentItem.FileStream.CanWrite;
				}
				catch (Exception)
				{
					return true;
				}
			}
		}

		public override long Length
		{
			get
			{
				try
				{
					var fi = CurrentItem;
					return (fi != null) && (fi.FileStream != null) ? fi.FileStream.Length : -1;
				}
				catch (Exception)
				{
					return -1;
				}
			}
		}

		public override long Position
		{
			get
			{
				try
				{
					var fi = CurrentItem;
					return ((fi != null) && (fi.FileStream != null)) ? fi.FileStream.Position : -1;				
				}
				catch (Exception)
				{
					return -1;
				}
			}
			set
			{
				try
				{
					var fi = CurrentItem;
					if ((fi != null) && (fi.FileStream != null))
						fi.FileStream.Position = value;
                }
				catch (Exception)
				{
				}
			}
		}

		public override void Flush()
		{
			try
			{
				var fi = CurrentItem;
				if ((fi != null) && (fi.FileStream != null)) fi.FileStream.Flush();
            }
			catch (Exception)
			{
			}
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			try
			{
				var fi = CurrentItem;
				return (fi != null) && (fi.FileStream != null) ? fi.FileStream.Seek(offset, origin) : -1;
			}
			catch (Exception)
			{
				return -1;
			}
		}

		public override void SetLength(long value)
		{
			try
			{
				var fi = CurrentItem;
				if ((fi != null) && (fi.FileStream != null))
					fi.FileStream.SetLength(value);
			}
			catch (Exception)
			{
			}
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			try
			{
				var fi = CurrentItem;
				return (fi != null) && (fi.FileStream != null) ? fi.FileStream.Read(buffer, offset, count) : -1;				
			}
			catch (Exception)
			{
				return -1;
			}
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			try
			{
				var fi = CurrentItem;
				if ((fi != null) && (fi.FileStream != null))
				{
					fi.FileStream.Write(buffer, offset, count);
					// Counted only after the underlying write returns, so a write that throws does
					// not advance the quota count.
					fi.DataWritten += count;
				}
			}
			catch (Exception)
			{
			}
		}

		public override void Close()
		{
			// Only the current item's file is closed here, because ShiftFiles closes each earlier
			// file before moving on.
			try
			{
				var fi = CurrentItem;
				if (fi != null)
					fi.CloseFile();
			}
			catch (Exception)
			{
			}
		}
		#endregion
	}
}
