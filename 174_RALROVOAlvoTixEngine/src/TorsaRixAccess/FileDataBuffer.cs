/*
 * Keeps a disk queue of value batches in one folder, so data outlives failed sends. Each batch
 * becomes a compressed BinaryFormatter record appended to a .buff file named by epoch seconds, and
 * a pointer file holds the file name and offset of the next unread record. GetDataToSend reads one
 * record at the pointer, and DataSentResponse(true) stores the new position and deletes files read
 * to the end. AppendDataToFile starts a new file when the current one is full, and
 * CheckBufferFilesSize deletes the oldest files to stay under the total size.
 */
namespace RALROVO.AlvoTix.Engine.TorsaRixAccess
{
  using System;
  using System.IO;
  using System.IO.Compression;
  using System.Runtime.Serialization;
  using System.Runtime.Serialization.Formatters.Binary;

  internal class FileDataBuffer : IDataBuffer
  {    
    public FileDataBuffer(string filePath, int maxBufferSize)
    {
      // Trimming the trailing separator stops paths built as folder + separator + name from
      // doubling it.
      m_FilePath = filePath.TrimEnd(Path.DirectorySeparatorChar);
      m_LastFileName = "";      
      m_MaxBufferSize = maxBufferSize;      
    }

    #region properties
    /// <summary>
    /// Taken as kilobytes: sizes are compared against 1024 times this value, and zero turns off
    /// writing to files.
    /// </summary>
    public int MaxBufferSize
    {
      get { return m_MaxBufferSize; }
      set { m_MaxBufferSize = value; }
    }
    #endregion


    #region public interface implementation
    /// <summary>
    /// Reads at most one stored batch at the saved read pointer; the position after it is held in
    /// memory until DataSentResponse confirms the send.
    /// </summary>
    public ValueItemsList GetDataToSend()
    {
      string fileName;
      long filePos;

      if (GetLastReadFileInfo(out fileName, out filePos)) {
        ValueItemsList valuesToSave = ReadDataFromfile(fileName, filePos);          
        if (valuesToSave != null) {
          AlvoTixDevice.EventLog.WriteLineToBuffer(2, 12, string.Format("File buffer returning some values from {0} at {1}", fileName, filePos));
        }
        return valuesToSave;
      }
      return null;    
    }

    public void SaveData(ValueItemsList valuesToSave)
    {
      // m_LastFileName starts empty, so the first call appends to the newest existing buffer file
      // or starts a new one.
      AppendDataToFile(valuesToSave, m_LastFileName);      
    }

    /// <summary>
    /// A failed send leaves the stored pointer unchanged, so the next GetDataToSend returns the
    /// same batch again.
    /// </summary>
    public void DataSentResponse(bool success)
    {
      if (success) {
        if (m_LastReadFileName!=null && m_LastReadFileName.Length>0) {
          AlvoTixDevice.EventLog.WriteLineToBuffer(2, 12, string.Format("0Buffer file {0} successfuly sent to torsarix up to position {1}.", m_LastReadFileName, m_LastReadFilePos));
        }
        // The pointer is stored first; CheckReadBufferFile may then replace it with the start of
        // the next file.
        SaveLastReadFileInfo(m_LastReadFileName, m_LastReadFilePos);
        CheckReadBufferFile();
      }      
    }
    #endregion
    

    #region private interface
    private void AppendDataToFile(ValueItemsList valuesToSave, string fileName)
    {
      try {
        ValueItemsList valuesToFile = new ValueItemsList();
        valuesToFile.ListDescription = valuesToSave.ListDescription;

        ValueItem v;
        for (int i = 0; i < valuesToSave.Count; i++)
        {
          v = valuesToSave[i];
          // TPGValue and ByteArrayValue items are dropped and never reach the file.
          if (v.Value.GetType() != typeof(RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.TPGValue) && v.Value.GetType() != typeof(RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.ByteArrayValue))
            valuesToFile.Add(v);
        }
        AlvoTixDevice.EventLog.WriteLineToBuffer(2, 12, string.Format("0Enter AppendDataToFile with {0}({1} serializable) values", valuesToSave.Count, valuesToFile.Count));

        IFormatter formatter = new BinaryFormatter();
        Stream memoryStream = new MemoryStream();
        // The compressor leaves memoryStream open, so its length can still be read and copied
        // after Close flushes the compressed data.
        GZipStream memCompressStream = new GZipStream(memoryStream, CompressionMode.Compress, true);
        formatter.Serialize(memCompressStream, valuesToFile);      
        memCompressStream.Close();

        if (!File.Exists(fileName)) {                  
          // With false the newest file is chosen, so appends continue where the last write ended.
          fileName = GetOldestBufferFileName(m_FilePath, false);          
        }

        // The per-file limit is the larger of one tenth of the total and 1024 bytes; with
        // MaxBufferSize 5000 that is 1024*5000/10 = 512000 bytes. A missing or overflowing target
        // starts a new file named by the current epoch seconds.
        if (!File.Exists(fileName) || FileDataBuffer.GetFileSize(fileName)+memoryStream.Length > Math.Max(1024 * m_MaxBufferSize / m_SplitFilesCount, m_MinBufferFileSize)) {
          fileName = string.Format("{0}{1}{2}{3}", m_FilePath, Path.DirectorySeparatorChar, GetEpochSeconds(DateTime.Now), m_BufferFileExtension);
          // Old files are trimmed before the new file exists, which makes room for it.
          CheckBufferFilesSize();
        }

        if (m_MaxBufferSize > 0) {
          try {
            using (Stream fstream = new FileStream(fileName, FileMode.Append, FileAccess.Write, FileShare.None)) {
              fstream.Seek(0, SeekOrigin.End);
              memoryStream.Seek(0, SeekOrigin.Begin);
              // Each record is an 8-byte timestamp, an 8-byte payload length and the compressed
              // payload; the header is flushed so it lands before the bytes copied next.
              BinaryWriter bw = new BinaryWriter(fstream, System.Text.Encoding.Default);
              bw.Write(GetEpochSeconds(DateTime.Now));
              bw.Write(memoryStream.Length);
              bw.Flush();              
              // Passing true closes both streams once the copy is done.
              ReadWriteStream(memoryStream, fstream, 0, true);              
            }
            AlvoTixDevice.EventLog.WriteLineToBuffer(2, 12, string.Format("0{0} values saved to bufer file {1}", valuesToFile.Count, fileName));
          }
          catch (Exception e) {
            AlvoTixDevice.EventLog.WriteLineToBuffer(6, 12, string.Format("0Saving data to buffer failed: {0}",e.ToString()));
          }
        }
        // Stored even when the file write failed or MaxBufferSize is 0, so the next append targets
        // the same name.
        m_LastFileName = fileName;
      }
      catch (Exception e) {
        AlvoTixDevice.EventLog.WriteLineToBuffer(6, 12, string.Format("0AppendDataToFile exc: {0}",e.ToString()));
      }
    }

    /// <summary>
    /// Any failure returns null, including a pointer at the end of the file, where ReadInt64 has
    /// nothing left to read.
    /// </summary>
    private ValueItemsList ReadDataFromfile(string fileName, long filePos)
    {      
      try {
        IFormatter formatter = new BinaryFormatter();
        using (Stream readStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read)) {
        readStream.Seek(filePos, SeekOrigin.Begin);
        BinaryReader br = new BinaryReader(readStream, System.Text.Encoding.Default);
        // The timestamp is read only to step over it.
        var timestamp = br.ReadInt64();
        long length = br.ReadInt64();
        MemoryStream memoryStream = new MemoryStream();
        // Exactly the recorded length is copied, which leaves readStream at the start of the next
        // record.
        ReadWriteStream(readStream, memoryStream, length, false);

        m_LastReadFileName = fileName;
        // The end of this record becomes the candidate pointer; it is only written to disk by
        // DataSentResponse.
        m_LastReadFilePos = readStream.Position;

        readStream.Close();
        memoryStream.Seek(0, SeekOrigin.Begin);
        GZipStream decompressStream = new GZipStream(memoryStream, CompressionMode.Decompress);
        ValueItemsList valuesToSave = (ValueItemsList)formatter.Deserialize(decompressStream);
        decompressStream.Close();

        return valuesToSave;
        }
      }
      catch (Exception){
      }

      return null;
    }

    /// <summary>
    /// Always returns true; fileName can be empty when neither the pointer file nor any buffer file
    /// exists, and ReadDataFromfile then returns null.
    /// </summary>
    private bool GetLastReadFileInfo(out string fileName, out long filePos)
    {
      fileName = "";
      filePos = 0;

      if (File.Exists(string.Format("{0}{1}{2}", m_FilePath, Path.DirectorySeparatorChar, m_BufferPointerFileName))) {
        using (FileStream readStream = new FileStream(string.Format("{0}{1}{2}", m_FilePath, Path.DirectorySeparatorChar, m_BufferPointerFileName), FileMode.Open, FileAccess.Read, FileShare.Read)) {
          try {
            BinaryReader reader = new BinaryReader(readStream);
            // Matches the length-prefixed string and 8-byte position written by
            // SaveLastReadFileInfo; a read failure keeps whatever was read before it.
            fileName = reader.ReadString();
            filePos = reader.ReadInt64();
          }
          catch { 
          }
        }
      }
      // When the named file is gone, reading restarts at offset 0 of the oldest buffer file.
      if (!File.Exists(fileName)) {
        fileName = GetOldestBufferFileName(m_FilePath, true);
        filePos = 0;
      }
            
      return true;
    }

    private void SaveLastReadFileInfo(string fileName, long filePos)
    {
      // FileMode.Create truncates, so the file holds only the latest pointer.
      using (FileStream writeStream = new FileStream(string.Format("{0}{1}{2}", m_FilePath, Path.DirectorySeparatorChar, m_BufferPointerFileName), FileMode.Create, FileAccess.Write, FileShare.Write)) {
        BinaryWriter writer = new BinaryWriter(writeStream);
        writer.Write(fileName ?? "");
        writer.Write(filePos);
        writer.Flush();
      }
    }

    /// <summary>
    /// With oldest true it returns the file with the smallest numeric name, with false the largest;
    /// given 100.buff and 250.buff these are 100.buff and 250.buff. Names that do not parse as
    /// Int64 are skipped, and an empty string means none was found.
    /// </summary>
    private string GetOldestBufferFileName(string path, bool oldest)
    {
      string oldestFile = "";
      long minTimestamp = (oldest ? Int64.MaxValue : Int64.MinValue);
      string[] fileList = Directory.GetFiles(path, string.Format("*{0}", m_BufferFileExtension), SearchOption.TopDirectoryOnly);

      foreach (string file in fileList) {
        try {
          if (oldest && Int64.Parse(Path.GetFileNameWithoutExtension(file)) < minTimestamp ||
              !oldest && Int64.Parse(Path.GetFileNameWithoutExtension(file)) > minTimestamp) {
            minTimestamp = Int64.Parse(Path.GetFileNameWithoutExtension(file));
            oldestFile = file;
          }
        }
        catch { 
        }
      }
      return oldestFile;      
    }

    private void CheckReadBufferFile()
    {
      FileInfo file = new FileInfo(m_LastReadFileName);
      // A file already deleted by CheckBufferFilesSize reports size 0, so the pointer moves on in
      // that case as well.
      if (file != null && m_LastReadFilePos >= FileDataBuffer.GetFileSize(m_LastReadFileName)) {
        AlvoTixDevice.EventLog.WriteLineToBuffer(2, 12, string.Format("0Buffer file {0} will be deleted.", m_LastReadFileName));
        // If this was the writer's current file, AppendDataToFile finds it missing and switches to
        // the newest remaining file or a new one.
        File.Delete(m_LastReadFileName);
        m_LastReadFileName = GetOldestBufferFileName(m_FilePath, true);
        m_LastReadFilePos = 0;
        SaveLastReadFileInfo(m_LastReadFileName, m_LastReadFilePos);
      }
    }

    private void CheckBufferFilesSize()
    {

      DirectoryInfo dir = new DirectoryInfo(m_FilePath);      
      long filesTotalSize = 0;

      try {
        FileInfo[] files = dir.GetFiles(string.Format("*{0}", m_BufferFileExtension), SearchOption.TopDirectoryOnly);
        // Sorting by name and then reversing puts names of equal length in newest-first numeric
        // order, so the older files are the ones deleted.
        Array.Sort<FileInfo>(files, (a, b) => a.Name.CompareTo(b.Name));
        Array.Reverse(files);
        long fSize;
        foreach (FileInfo file in files) {
          fSize = FileDataBuffer.GetFileSize(string.Format("{0}{1}{2}", m_FilePath, Path.DirectorySeparatorChar, file.Name));
          // A file is kept only if it, the files kept so far and room for one more file fit in
          // 1024*MaxBufferSize bytes; with 1000 that total is 1024000 and the room 102400, so kept
          // files may sum to at most 921600. Smaller files later in the list can still be kept
          // after one is deleted.
          if (filesTotalSize+fSize+Math.Max(1024 * m_MaxBufferSize / m_SplitFilesCount, m_MinBufferFileSize)>1024*m_MaxBufferSize) {
            AlvoTixDevice.EventLog.WriteLineToBuffer(2, 12, string.Format("0File {0}{1}{2} exceeds max buffer file size [{3} - {4} : {5}].",m_FilePath, Path.DirectorySeparatorChar, file.Name, fSize, filesTotalSize, m_MaxBufferSize));
            File.Delete(string.Format("{0}{1}{2}", m_FilePath, Path.DirectorySeparatorChar, file.Name));            
          }
          else {
            filesTotalSize += fSize;
          }
        }        
      }
      catch { 
      }
    }
    
    /// <summary>
    /// Copies in 32768-byte chunks; a positive maxLength caps the total at that many bytes,
    /// otherwise the copy runs to the end of readStream.
    /// </summary>
    private void ReadWriteStream(Stream readStream, Stream writeStream, long maxLength, bool closeStreams)
    {
      byte[] buffer = new byte[32768];
      int bytesRead = 0;
      long totalBytes = 0;
      // With maxLength 70000 the reads ask for 32768, 32768, 4464 and then 0 bytes, and the
      // zero-byte read ends the loop.
      while ((bytesRead = readStream.Read(buffer, 0, maxLength>0 ? Math.Min(buffer.Length, (int)(maxLength-totalBytes)) : buffer.Length)) > 0 && (maxLength <= 0 || totalBytes < maxLength)) {
        writeStream.Write(buffer, 0, bytesRead);      
        totalBytes += bytesRead;
      }
      if (closeStreams) {
        readStream.Close();
        writeStream.Close();          
      }
    }

    /// <summary>
    /// Whole seconds since the Unix epoch, taken from the DateTime as given; the callers here pass
    /// local time.
    /// </summary>
    private Int64 GetEpochSeconds(DateTime time)
    {
      var diff =  time - new DateTime(1970,1,1);      
      return (Int64)diff.TotalSeconds;      
    }    

    /// <summary>
    /// Returns 0 for a missing or unreadable file, which the size checks then treat as empty.
    /// </summary>
    internal static long GetFileSize(string fileName)
    {
      try {
        using (Stream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read)) {
          return stream.Length;
        }
      }
      catch {
      }
      return 0;
    }
    #endregion


    #region members
    private const string m_BufferPointerFileName = "buffer_pointer.dat";
    private const string m_BufferFileExtension = ".buff";

    private int m_MaxBufferSize = 0;
    /// <summary>
    /// Lower bound, in bytes, for the per-file size limit.
    /// </summary>
    private int m_MinBufferFileSize = 1024;
    /// <summary>
    /// The total limit is split into this many file-sized parts.
    /// </summary>
    private int m_SplitFilesCount = 10;
    private string m_FilePath;
    private string m_LastFileName;
    private string m_LastReadFileName;
    private long m_LastReadFilePos = 0;    
    #endregion
        
  }
}
