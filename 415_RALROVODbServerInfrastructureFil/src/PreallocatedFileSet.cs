using System;
using System.IO;
using System.Linq;

namespace RALROVO.Db.Server.Infrastructure.FileBackend
{
    /// <summary>
    /// A data file that is allocated ahead of its content: it is made segmentSize long (zeros) and
    /// grows by segmentGrowth when written past its end, so readers stop at the first zero record.
    /// A file opened for writing comes to disk only with the first write (ExistsOnDisk tells).
    /// </summary>
    public class PreallocatedFileSet : Stream
    {
        readonly string m_Path;
        readonly bool m_Write;
        readonly long m_SegmentSize;
        readonly long m_SegmentGrowth;
        FileStream m_File;
        long m_Position;

        public string BasePath { get; }
        public string BaseFileName { get; }
        /// <summary>The length a new file is allocated with.</summary>
        public long FileSegmentLength => m_SegmentSize;

        public PreallocatedFileSet(string basePath, string baseFileName, bool write)
            : this(basePath, baseFileName, write, 0x100000, 0x100000)
        {
        }

        public PreallocatedFileSet(string basePath, string baseFileName, bool write, long segmentSize, long segmentGrowth)
        {
            BasePath = basePath;
            BaseFileName = baseFileName;
            m_Path = Path.Combine(basePath, baseFileName);
            m_Write = write;
            m_SegmentSize = Math.Max(segmentSize, 1);
            m_SegmentGrowth = Math.Max(segmentGrowth, 1);
            if (!write)
                m_File = new FileStream(m_Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            else if (File.Exists(m_Path))
                m_File = new FileStream(m_Path, FileMode.Open, FileAccess.ReadWrite, FileShare.Read | FileShare.Delete);
        }

        /// <summary>True when any of the (base path, file name) pairs is a file on disk.</summary>
        public static bool AtLeastOneExistOnDisk(Tuple<string, string>[] files) =>
            files.Any(f => File.Exists(Path.Combine(f.Item1, f.Item2)));

        public bool ExistsOnDisk => File.Exists(m_Path);

        /// <summary>Bytes allocated on disk.</summary>
        public long PreallocatedSpace => m_File?.Length ?? 0;

        void EnsureFile(long neededLength)
        {
            if (m_File == null)
            {
                Directory.CreateDirectory(BasePath);
                m_File = new FileStream(m_Path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read | FileShare.Delete);
                if (m_File.Length < m_SegmentSize)
                    m_File.SetLength(m_SegmentSize);
            }
            if (neededLength > m_File.Length)
            {
                long growths = (neededLength - m_File.Length + m_SegmentGrowth - 1) / m_SegmentGrowth;
                m_File.SetLength(m_File.Length + growths * m_SegmentGrowth);
            }
        }

        public override bool CanRead => true;
        public override bool CanSeek => true;
        public override bool CanWrite => m_Write;
        public override long Length => PreallocatedSpace;

        public override long Position
        {
            get => m_Position;
            set
            {
                if (value < 0)
                    throw new ArgumentOutOfRangeException(nameof(value));
                m_Position = value;
            }
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            switch (origin)
            {
                case SeekOrigin.Begin: Position = offset; break;
                case SeekOrigin.Current: Position = m_Position + offset; break;
                default: Position = Length + offset; break;
            }
            return m_Position;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (m_File == null && m_Write && File.Exists(m_Path))
                m_File = new FileStream(m_Path, FileMode.Open, FileAccess.ReadWrite, FileShare.Read | FileShare.Delete);
            if (m_File == null || m_Position >= m_File.Length)
                return 0;
            m_File.Position = m_Position;
            int read = m_File.Read(buffer, offset, (int)Math.Min(count, m_File.Length - m_Position));
            m_Position += read;
            return read;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (!m_Write)
                throw new NotSupportedException("The file is open for reading only: " + m_Path);
            EnsureFile(m_Position + count);
            m_File.Position = m_Position;
            m_File.Write(buffer, offset, count);
            m_Position += count;
        }

        /// <summary>Writes zeros from <paramref name="offset"/> to the end of the file, bufferSize bytes at a time; the position goes to offset.</summary>
        public void ZeroContent(long offset, int bufferSize)
        {
            m_Position = offset;
            if (m_File == null)
                return;
            var zeros = new byte[bufferSize];
            m_File.Position = offset;
            for (long left = m_File.Length - offset; left > 0; left -= bufferSize)
                m_File.Write(zeros, 0, (int)Math.Min(bufferSize, left));
            m_File.Flush();
        }

        /// <summary>Writes zeros over the whole file; the position goes to 0.</summary>
        public void ZeroContent(int bufferSize) => ZeroContent(0, bufferSize);

        /// <summary>Removes the file from disk; a later write makes it anew.</summary>
        public void Delete()
        {
            m_File?.Dispose();
            m_File = null;
            m_Position = 0;
            if (File.Exists(m_Path))
                File.Delete(m_Path);
        }

        /// <summary>Flushes and lets go of the file on disk; a later read or write opens it again.</summary>
        public void FreeInfrastructure()
        {
            m_File?.Flush(true);
            m_File?.Dispose();
            m_File = null;
            if (m_Write || !File.Exists(m_Path))
                return;
            m_File = new FileStream(m_Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
        }

        /// <summary>Copies the file on disk to fileName in basePath (overwriting it).</summary>
        public void Copy(string basePath, string fileName)
        {
            m_File?.Flush(true);
            File.Copy(m_Path, Path.Combine(basePath, fileName), true);
        }

        public override void Flush() => m_File?.Flush();

        public void Flush(bool flushToDisk) => m_File?.Flush(flushToDisk);

        public override void SetLength(long value) => EnsureFile(value);

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_File?.Dispose();
                m_File = null;
            }
            base.Dispose(disposing);
        }
    }
}
