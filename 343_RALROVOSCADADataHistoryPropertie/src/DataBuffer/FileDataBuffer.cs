/*
 * Keeps items of type T on disk as a queue of gzip-compressed JSON records spread over files named
 * by their creation time in Unix seconds. SaveData appends a record, prefixed by a write time and
 * the compressed length, to the newest file. A new file is started when the record would push the
 * current file past its share of the size limit, and older files are pruned first. GetData reads
 * one record at the position kept in a pointer file, or from the oldest file at position 0.
 * TreatGetDataResponse or SaveSentItemsInfo must follow each GetData, because they use the read
 * state it leaves to move the pointer and delete fully read files.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.Json;
using System.Runtime.Serialization.Json;
using Microsoft.Extensions.Logging;
using RALROVO.SCADA.Shared;

namespace RALROVO.SCADA.Data.HistoryProperties.BasicPack.DataBuffer
{
    /// <summary>
    /// T needs a parameterless constructor so that an empty T can be returned whenever nothing can
    /// be read.
    /// </summary>
    public class FileDataBuffer<T> : IDataBuffer<T> where T : new()
    {
        /// <summary>
        /// Kilobytes: every size check multiplies it by 1024, and a value of 0 or less stops all
        /// writes.
        /// </summary>
        private int m_MaxBufferSize;
        /// <summary>
        /// Floor for the per-file threshold; for example, a 5 KB limit gives 5120 / 10 = 512 bytes,
        /// which is raised to 1024.
        /// </summary>
        private int m_MinBufferFileSize = 1024;                             // will not check file size if < then this

        /// <summary>
        /// Per-file threshold is the total limit divided by this; for example, 1000 KB gives files
        /// of up to 102400 bytes.
        /// </summary>
        private int m_SplitFilesCount = 10;

        /// <summary>
        /// Trimmed so that joining with one separator gives a single separator between directory
        /// and file name.
        /// </summary>
        private string m_FilePath;
        /// <summary>
        /// Empty until the first save; AppendDataToFile then falls back to the newest existing
        /// buffer file.
        /// </summary>
        private string m_LastFileName;

        /// <summary>
        /// Set by ReadDataFromFile to the file and the end position of the record it just returned;
        /// TreatGetDataResponse moves the pointer there.
        /// </summary>
        private string m_LastReadFileName;
        private long m_LastReadFilePos;
        /// <summary>
        /// Items of the current record already reported as sent; it is loaded by GetData and reset
        /// to 0 whenever the pointer moves to a new record.
        /// </summary>
        private long m_LastReadAndSavedItemsCount;
        /// <summary>
        /// Start position of the record being read, as stored in the pointer file; partial progress
        /// keeps the pointer here.
        /// </summary>
        private long m_LastFinishedReadFilePos;

        /// <summary>
        /// Holds a BufferFileInfo as JSON in the buffer directory.
        /// </summary>
        private const string m_BufferPointerFileName = "buffer_pointer.dat";
        private const string m_BufferFileExtension = ".buff";

        /// <summary>
        /// May be null when no logger factory is set, so every use goes through the
        /// null-conditional operator.
        /// </summary>
        private static readonly ILogger m_Logger = ScadaServerTraceSource.LoggerFactory?.CreateLogger<FileDataBuffer<T>>();

        #region IDataBuffer members

        /// <summary>
        /// The directory is created from the untrimmed path; existing files in it are picked up by
        /// the next read or save.
        /// </summary>
        public FileDataBuffer(string filePath, int maxBufferSize)
        {
            m_FilePath = filePath.TrimEnd(Path.DirectorySeparatorChar);
            m_LastFileName = "";
            m_LastReadFileName = "";
            m_MaxBufferSize = maxBufferSize;

            Directory.CreateDirectory(filePath);
        }

        public int MaxBufferSize
        {
            get
            {
                return m_MaxBufferSize;
            }
            set
            {
                m_MaxBufferSize = value;
            }
        }

        /// <summary>
        /// Also overwrites m_LastReadAndSavedItemsCount from the pointer file through the out
        /// argument.
        /// </summary>
        public T GetData()
        {
            T ret = new T();

            // The call returns true in every path; with no buffer files the name is empty,
            // File.Exists fails and the empty T is returned.
            if (GetLastReadFileInfo(out string fileName, out long filePos, out m_LastReadAndSavedItemsCount))
            {
                if (File.Exists(fileName))
                {
                    ret = ReadDataFromFile(fileName, filePos);
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns false when the limit is 0 or less, or when the write fails.
        /// </summary>
        public bool SaveData(T dataToSave)
        {
            return AppendDataToFile(dataToSave, m_LastFileName);
        }

        /// <summary>
        /// On failure nothing moves, so the next GetData returns the same record again.
        /// </summary>
        public void TreatGetDataResponse(bool success)
        {
            if (success)
            {
                m_Logger?.LogTrace($"Buffer file {m_LastReadFileName} successfuly sent to torsarix up to position {m_LastReadFilePos}.");

                // The item count goes back to 0 because the pointer now stands at the next,
                // untouched record.
                SaveLastReadFileInfo(m_LastReadFileName, m_LastReadFilePos, 0);
                CheckReadBufferFile();
            }
        }

        /// <summary>
        /// Records partial progress: the pointer stays at the start of the record and the count
        /// grows, for example from 3 to 3 + 5 = 8.
        /// </summary>
        public void SaveSentItemsInfo(long savedItemsCount)
        {
            m_Logger?.LogTrace($"{savedItemsCount} items from buffer file {m_LastReadFileName} successfuly sent to torsarix up to position {m_LastReadFilePos}.");

            SaveLastReadFileInfo(m_LastReadFileName, m_LastFinishedReadFilePos, m_LastReadAndSavedItemsCount + savedItemsCount);
            // The pointer still sits at the record start, so the file is deleted only if that
            // start is already at or past its end.
            CheckReadBufferFile();
        }

        /// <summary>
        /// Reflects the last GetData or pointer save, whichever came later.
        /// </summary>
        public long GetLastSentItemsCount()
        {
            return m_LastReadAndSavedItemsCount;
        }
        #endregion

        #region Private members
        private void SendDataToStream(Stream stream, T data)
        {
            var ser = new DataContractJsonSerializer(typeof(T));    // Note: must use DataContractJsonSerializer as BinaryFormatter is not secure
            ser.WriteObject(stream, data);

        }

        private T ReadDataFromStream(Stream stream)
        {
            var ser = new DataContractJsonSerializer(typeof(T));    // Note: must use DataContractJsonSerializer as BinaryFormatter is not secure

            return (T)ser.ReadObject(stream);
        }

        private bool AppendDataToFile(T valuesToSave, string fileName)
        {
            bool written = false;

            try
            {
                // Serialize and compress the values
                using (Stream compressed = new MemoryStream())
                {
                    // leaveOpen keeps the MemoryStream usable after the gzip stream is disposed,
                    // and the disposal writes the gzip trailer, so Length is complete after this
                    // block.
                    using (GZipStream gzip = new GZipStream(compressed, CompressionMode.Compress, true))
                    {
                        SendDataToStream(gzip, valuesToSave);
                    }

                    // The first save, or a save after the last file was deleted, continues the
                    // newest existing file.
                    if (!File.Exists(fileName))
                    {
                        fileName = GetOldestBufferFileName(m_FilePath, false);
                    }

                    // For example, with a 2000 KB limit the threshold is 204800 bytes, so a file
                    // of 204000 bytes plus a 1000-byte record starts a new file.
                    if ((!File.Exists(fileName)) || (GetFileSize(fileName) + compressed.Length > Math.Max(m_MaxBufferSize * 1024 / m_SplitFilesCount, m_MinBufferFileSize)))
                    {
                        try
                        {
                            Directory.CreateDirectory(m_FilePath);
                        }
                        catch
                        {
                            // not our business
                        }

                        // Two rollovers within the same second produce the same name, and the
                        // second write then appends to that file.
                        fileName = $"{m_FilePath}{Path.DirectorySeparatorChar}{GetEpochSeconds(DateTime.UtcNow)}{m_BufferFileExtension}";

                        // The new file does not exist yet, so pruning only measures the older
                        // files and leaves one threshold of room for it.
                        CheckBufferFilesSize();
                    }

                    // With a limit of 0 or less nothing is written, but m_LastFileName is still
                    // updated below.
                    if (m_MaxBufferSize > 0)
                    {
                        try
                        {
                            // Store the serialized data to the file
                            WriteStreamToFile(fileName, compressed);
                            written = true;
                        }
                        catch (IOException ex)
                        {
                            m_Logger?.LogError($"Saving data to buffer failed: {ex}");
                        }
                        catch (Exception ex)
                        {
                            m_Logger?.LogError($"Saving data to buffer failed: {ex}");
                        }
                    }

                    m_LastFileName = fileName;
                }

            }
            catch (Exception exc)
            {
                m_Logger?.LogError($"AppendDataToFile exc: {exc}");
            }

            return written;
        }

        /// <summary>
        /// Record layout is an 8-byte write time, an 8-byte compressed length, then the compressed
        /// bytes; both streams are closed afterwards.
        /// </summary>
        private void WriteStreamToFile(string fileName, Stream stream)
        {
            using (Stream fs = new FileStream(fileName, FileMode.Append, FileAccess.Write, FileShare.None))
            {
                fs.Seek(0, SeekOrigin.End);
                // The MemoryStream is left at its end after compression, so it is rewound before
                // copying.
                stream.Seek(0, SeekOrigin.Begin);
                BinaryWriter writer = new BinaryWriter(fs, Encoding.Default);
                writer.Write(GetEpochSeconds(DateTime.UtcNow));
                writer.Write(stream.Length);
                writer.Flush();
                ReadWriteStream(stream, fs, 0, true);

                m_Logger?.LogTrace($"Data saved to bufer file {fileName}");
            }
        }

        /// <summary>
        /// Any failure yields an empty T and leaves the read state from the previous call
        /// unchanged.
        /// </summary>
        private T ReadDataFromFile(string fileName, long filePos)
        {
            try
            {
                using (Stream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    fs.Seek(filePos, SeekOrigin.Begin);
                    BinaryReader reader = new BinaryReader(fs, Encoding.Default);

                    reader.ReadInt64(); // skip unused epoch seconds
                    long lengthToRead = reader.ReadInt64();

                    using (Stream compressed = new MemoryStream())
                    {
                        // Copies exactly the stored length and keeps fs open so its position can
                        // still be read.
                        ReadWriteStream(fs, compressed, lengthToRead, false);
                        m_LastReadFileName = fileName;
                        // This is now the start of the next record, which is where a successful
                        // send moves the pointer.
                        m_LastReadFilePos = fs.Position;

                        fs.Close();

                        // Decompress the serialized data
                        compressed.Seek(0, SeekOrigin.Begin);
                        // leaveOpen lets the outer using block dispose the MemoryStream.
                        using (GZipStream gzip = new GZipStream(compressed, CompressionMode.Decompress, true))
                        {
                            // Deserialize and return it
                            return (T)ReadDataFromStream(gzip);
                        }
                    }
                }
            }
            catch (IOException)
            {
                // Handle exception (e.g. file stream cannot be opened)
            }
            catch (Exception)
            {
                // Handle exception (e.g. file stream cannot be read)
            }

            return new T();
        }

        private bool GetLastReadFileInfo(out string fileName, out long filePos, out long readItemsCount)
        {
            fileName = "";
            filePos = 0;
            readItemsCount = 0;
            if (File.Exists($"{m_FilePath}{Path.DirectorySeparatorChar}{m_BufferPointerFileName}"))
            {
                {
                    try
                    {
                        using (BinaryReader reader = new BinaryReader(new FileStream($"{m_FilePath}{Path.DirectorySeparatorChar}{m_BufferPointerFileName}", FileMode.Open, FileAccess.Read, FileShare.Read), Encoding.UTF8))
                        {
                            // The whole pointer file is parsed as UTF-8 JSON; a malformed file is
                            // caught and leaves the defaults set above.
                            BufferFileInfo lastReadFileInfo = JsonSerializer.Deserialize<BufferFileInfo>(reader.ReadBytes((int)reader.BaseStream.Length));

                            fileName = lastReadFileInfo.FileName;
                            filePos = lastReadFileInfo.FilePos;
                            readItemsCount = lastReadFileInfo.ReadItemsCount;
                        }
                    }
                    catch
                    {
                        // Handle exception (e.g. file stream cannot be opened)
                    }
                }
            }

            // A missing or stale pointer falls back to the oldest buffer file at position 0. The
            // count of items sent is reset to 0.
            if (!File.Exists(fileName))
            {
                fileName = GetOldestBufferFileName(m_FilePath, true);
                filePos = 0;
                readItemsCount = 0;
            }

            // Start of the record about to be read, used later by SaveSentItemsInfo.
            m_LastFinishedReadFilePos = filePos;

            return true;
        }

        /// <summary>
        /// FileMode.Create truncates the previous pointer; only IOException is caught here.
        /// </summary>
        private void SaveLastReadFileInfo(string fileName, long filePos, long readItemsCount)
        {
            try
            {
                BufferFileInfo lastReadFileInfo = new BufferFileInfo();
                using (BinaryWriter writer = new BinaryWriter(new FileStream($"{m_FilePath}{Path.DirectorySeparatorChar}{m_BufferPointerFileName}", FileMode.Create, FileAccess.Write, FileShare.Write), Encoding.UTF8))
                {
                    m_LastReadAndSavedItemsCount = readItemsCount;

                    lastReadFileInfo.FileName = fileName;
                    lastReadFileInfo.FilePos = filePos;
                    lastReadFileInfo.ReadItemsCount = readItemsCount;
                    // With IgnoreNullValues a null name is left out; reading it back gives a null
                    // name, which fails File.Exists and falls back to the oldest file.
                    byte[] bytes = JsonSerializer.SerializeToUtf8Bytes(lastReadFileInfo, new JsonSerializerOptions()
                    {
                        WriteIndented = false,
                        IgnoreNullValues = true
                    });
                    writer.Write(bytes);

                    m_LastFinishedReadFilePos = filePos;
                }
            }
            catch (IOException)
            {
                // Handle exception (e.g. file stream cannot be opened)
            }

        }

        /// <summary>
        /// With oldest true it picks the smallest epoch name, otherwise the largest; names that do
        /// not parse as long are skipped, and no match or any error gives an empty string.
        /// </summary>
        private string GetOldestBufferFileName(string path, bool oldest)
        {
            string bufferFileName = "";
            long fileSeconds = oldest ? long.MaxValue : long.MinValue;
            try
            {
                string[] files = Directory.GetFiles(path, $"*{m_BufferFileExtension}", SearchOption.TopDirectoryOnly);
                foreach (var file in files)
                {
                    if (long.TryParse(Path.GetFileNameWithoutExtension(file), out long seconds))
                    {
                        if ((oldest && seconds < fileSeconds) || (!oldest && seconds > fileSeconds))
                        {
                            fileSeconds = seconds;
                            bufferFileName = file;
                        }
                    }
                }
            }
            catch
            {

            }
            return bufferFileName;
        }

        /// <summary>
        /// GetFileSize returns 0 for a missing file, so a vanished read file also counts as
        /// finished and the pointer moves to the oldest remaining file at position 0.
        /// </summary>
        private void CheckReadBufferFile()
        {
            try
            {
                FileInfo fileInfo = new FileInfo(m_LastReadFileName);
                if (fileInfo != null)
                {
                    if (m_LastFinishedReadFilePos >= GetFileSize(m_LastReadFileName))
                    {
                        m_Logger?.LogTrace($"Buffer file {m_LastReadFileName} will be deleted.");

                        File.Delete(m_LastReadFileName);

                        m_LastReadFileName = GetOldestBufferFileName(m_FilePath, true);
                        m_LastReadFilePos = 0;
                        m_LastReadAndSavedItemsCount = 0;

                        SaveLastReadFileInfo(m_LastReadFileName, m_LastReadFilePos, m_LastReadAndSavedItemsCount);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Keeps newer files while their running total plus one per-file slot fits the limit; for
        /// example, with a 1000 KB limit and 102400-byte files, 9 are kept and older ones are
        /// deleted.
        /// </summary>
        private void CheckBufferFilesSize()
        {
            DirectoryInfo bufferPath = new DirectoryInfo(m_FilePath);
            long filesSize = 0;
            try
            {
                FileInfo[] filesSortedByName = bufferPath.GetFiles($"*{m_BufferFileExtension}", SearchOption.TopDirectoryOnly);
                // Names of equal digit count sort in time order, so the reversal puts the newest
                // first.
                Array.Sort(filesSortedByName, delegate (FileInfo a, FileInfo b) { return a.Name.CompareTo(b.Name); });
                Array.Reverse(filesSortedByName);

                foreach (var fileInfo in filesSortedByName)
                {
                    long currFileSize = GetFileSize($"{m_FilePath}{Path.DirectorySeparatorChar}{fileInfo.Name}");
                    if (filesSize + currFileSize + Math.Max(m_MaxBufferSize * 1024 / m_SplitFilesCount, m_MinBufferFileSize) > m_MaxBufferSize * 1024)
                    {
                        m_Logger?.LogTrace($"File {m_FilePath}{Path.DirectorySeparatorChar}{fileInfo.Name} exceeds max buffer file size [{currFileSize} - {filesSize} : {m_MaxBufferSize}].");

                        File.Delete($"{m_FilePath}{Path.DirectorySeparatorChar}{fileInfo.Name}");
                        continue;
                    }

                    // Deleted files are not counted, so a smaller, older file can still fit and be
                    // kept.
                    filesSize += currFileSize;
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Copies in 32 KB chunks; for example, a maxLength of 40000 reads 32768, then 7232, then
        /// asks for 0 bytes and stops, while a maxLength of 0 or less copies to the end.
        /// </summary>
        private void ReadWriteStream(Stream readStream, Stream writeStream, long maxLength, bool closeStreams)
        {
            int Length = 32768;
            Byte[] buffer = new Byte[Length];
            int bytesRead;
            long totalRead = 0;
            while ((bytesRead = readStream.Read(buffer, 0, (maxLength > 0) ? Math.Min(buffer.Length, (int)(maxLength - totalRead)) : buffer.Length)) > 0
                && (maxLength <= 0 || totalRead < maxLength))
            {
                writeStream.Write(buffer, 0, bytesRead);
                totalRead += bytesRead;
            }

            if (closeStreams)
            {
                readStream.Close();
                writeStream.Close();
            }
        }

        /// <summary>
        /// The time is converted to whole seconds, with the fraction dropped; this value is used
        /// for file names and record headers.
        /// </summary>
        private long GetEpochSeconds(DateTime time)
        {
            DateTime dayOne = new DateTime(1970, 1, 1);
            return (long)(time - dayOne).TotalSeconds;
        }
        #endregion

        #region Fast file info routines

        /// <summary>
        /// Any error, including a missing file, gives 0, which callers treat as an empty file.
        /// </summary>
        private long GetFileSize(string fileName)
        {
            try
            {
                if (Environment.OSVersion.Platform == PlatformID.Unix)
                {
                    // same mono issue with filestream length - empty files
                    using (Stream fStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        return fStream.Length;
                    }
                }
                else
                {
                    FileInfo fileInfo = new FileInfo(fileName);
                    return fileInfo.Length;
                }
            }
            catch
            {
            }
            return 0;
        }
        #endregion

    }

    /// <summary>
    /// Serialized with System.Text.Json under these property names as the pointer file's contents.
    /// </summary>
    public struct BufferFileInfo
    {
        public string FileName { get; set; }
        public long FilePos { get; set; }
        public long ReadItemsCount { get; set; }
    }
}
