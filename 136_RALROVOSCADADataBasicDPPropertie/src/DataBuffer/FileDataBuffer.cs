/*
 * Stores objects of type T in a disk-backed queue of gzip-compressed JSON records and returns them
 * oldest first. SaveData appends each record to a .buff file named by epoch seconds, starting a
 * new file when the current one would exceed its share of MaxBufferSize and then deleting older
 * files to keep the total under the limit. A pointer file stores the file, byte position and sent
 * item count of the next record to read. GetData reads the record at that pointer without moving
 * it; TreatGetDataResponse(true) advances past it and deletes a fully read file, while
 * SaveSentItemsInfo only raises the item count.
 */
using System;
using System.Diagnostics;
using System.IO;
using RALROVO.SCADA.Shared;
using System.Runtime.Serialization.Json;
using System.IO.Compression;
using System.Linq;

namespace RALROVO.SCADA.Data.BasicDPProperties.DataBuffer
{
	public class FileDataBuffer<T> : IDataBuffer<T> where T : new ()
	{
		/// <summary>
		/// This is the total limit in KB across all buffer files; a value of 0 or less makes
		/// SaveData write nothing and return false.
		/// </summary>
		private int m_MaxBufferSize; //[KB]
		/// <summary>
		/// Sets a lower bound on the per-file size threshold, so very small limits still allow
		/// 1024-byte files.
		/// </summary>
		private int m_MinBufferFileSize = 1024; //[B]
		private string m_FilePath;
		/// <summary>
		/// Holds the file the last save went to; SaveData keeps appending there while it exists and
		/// has room.
		/// </summary>
		private string m_LastFileName;
		private string m_LastReadFileName;
		/// <summary>
		/// Holds the byte position just after the last record read; it stays in memory until
		/// TreatGetDataResponse writes it to the pointer file.
		/// </summary>
		private long m_LastReadFilePos;
		private long m_LastReadAndSavedItemsCount;
		/// <summary>
		/// Holds the start position of the record being read, as last loaded from or written to the
		/// pointer file.
		/// </summary>
		private long m_LastFinishedReadFilePos;
		private readonly string m_BufferPointerFileName = "buffer_pointer.dat";
		private readonly string m_BufferFileExtension = ".buff";
		/// <summary>
		/// MaxBufferSize is divided into this many slots, so each file holds about a tenth of the
		/// limit.
		/// </summary>
		private int m_SplitFilesCount = 10; //+ 1 aktívny

		public FileDataBuffer(string filePath, int maxBufferSize)
			: base()
		{
			// The trailing separator is removed so that later paths join with exactly one
			// separator.
			m_FilePath = filePath.TrimEnd(Path.DirectorySeparatorChar);
			m_LastFileName = "";
			m_LastReadFileName = "";
			m_MaxBufferSize = maxBufferSize;

			Directory.CreateDirectory(filePath);
		}

		private void SendDataToStream(Stream stream, T data)
		{
			DataContractJsonSerializer xSerializer = new DataContractJsonSerializer(typeof(T));
			xSerializer.WriteObject(stream, data);
		}

		private T ReadDataFromStream(Stream stream)
		{
			DataContractJsonSerializer xSerializer = new DataContractJsonSerializer(typeof(T));
			return (T)xSerializer.ReadObject(stream);
		}

		/// <summary>
		/// Compresses the record in memory first so its length is known, then picks the target
		/// file, and returns true only if the record reached disk; every exception is traced and
		/// reported as false.
		/// </summary>
		private bool AppendDataToFile(T valuesToSave, string fileName)
		{
			bool success = false;
			try
			{
				using (Stream tmpStream = new MemoryStream())
				{
					using (GZipStream gzStream = new GZipStream(tmpStream, CompressionMode.Compress, true))
					{
						SendDataToStream(gzStream, valuesToSave);
						//zápis hlavičky bude, keď viem, do ktorého súboru ukladať
					}

					// If the remembered file no longer exists, the newest existing buffer file is
					// tried instead.
					if (!File.Exists(fileName))
					{
						//ak je žiaden súbor nastavený , alebo nejestvuje, tak zober najstarri na ukladanie .. sú to buffre, čo eště neboli uplne poslané
						fileName = GetOldestBufferFileName(m_FilePath, false);
					}
					// Rollover example: a MaxBufferSize of 100 gives max(102400 / 10, 1024) =
					// 10240 bytes, so a 500-byte record goes to a new file once the current one is
					// larger than 9740 bytes; older files are then pruned to make room.
					if (!File.Exists(fileName) || (GetFileSize(fileName) + tmpStream.Length > Math.Max(((m_MaxBufferSize * 1024) / (m_SplitFilesCount)), m_MinBufferFileSize)))
					{
						//vytvorím nový súbor na ukladanie buffra
						try
						{
							Directory.CreateDirectory(m_FilePath);
						}
						catch {}
						//použijem epoch seconds ako nazov, kvôli usporiadaniu
						fileName = $"{m_FilePath}{Path.DirectorySeparatorChar}{GetEpochSeconds(DateTime.UtcNow)}{m_BufferFileExtension}";

						//lebo novy potrebujem!
						CheckBufferFilesSize();
					}

					// With a limit of 0 or less nothing is written, but the chosen file name is
					// still remembered.
					if (m_MaxBufferSize > 0)
					{
						try
						{
							WriteStreamToFile(fileName, tmpStream);
							success = true;
						}
						catch (IOException ie)
						{
							ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, string.Format("Saving data to buffer failed: {0}",
							ie.ToString()));
						}
						catch (Exception e)
						{
							ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, string.Format("Saving data to buffer failed: {0}",
							e.ToString()));
						}
					}
					m_LastFileName = fileName;
				}
			}
			catch (Exception e)
			{
				ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, $"AppendDataToFile exc: {e.ToString()}");
			}
			return success;
		}

		/// <summary>
		/// Each record is laid out as an 8-byte epoch-second save time, an 8-byte compressed length
		/// and then the gzip bytes; ReadDataFromFile depends on this order.
		/// </summary>
		private void WriteStreamToFile(string fileName, Stream stream)
		{
			using (Stream fileStream = new FileStream(fileName, FileMode.Append, FileAccess.Write, FileShare.None))
			{
				fileStream.Seek(0, SeekOrigin.End);
				stream.Seek(0, SeekOrigin.Begin);
				BinaryWriter bw = new BinaryWriter(fileStream, System.Text.Encoding.Default);
				bw.Write(GetEpochSeconds(DateTime.UtcNow)); //kvôli pamäti zapisujem presné časy
				bw.Write(stream.Length);
				bw.Flush();
				ReadWriteStream(stream, fileStream, 0, true);
				ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Verbose, 0, $"Data saved to bufer file {fileName}");
			}
		}

		/// <summary>
		/// Returns the record at filePos and moves the in-memory read position past it. On any
		/// exception it returns new T(), and a failure before the record bytes are copied leaves
		/// the read position unchanged.
		/// </summary>
		private T ReadDataFromFile(string fileName, long filePos)
		{
			try
			{
				using (Stream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					fileStream.Seek(filePos, SeekOrigin.Begin);
					BinaryReader br = new BinaryReader(fileStream, System.Text.Encoding.Default);
					br.ReadInt64(); //Time
					var length = br.ReadInt64();

					using (MemoryStream tmpStream = new MemoryStream())
					{
						ReadWriteStream(fileStream, tmpStream, length, false);
						// These fields are updated before decompression, so a later decode failure
						// still leaves them pointing past the record.
						m_LastReadFileName = fileName;
						m_LastReadFilePos = fileStream.Position;
						fileStream.Close();

						tmpStream.Seek(0, SeekOrigin.Begin);
						using (GZipStream gzStream = new GZipStream(tmpStream, CompressionMode.Decompress, true))
						{
							return ReadDataFromStream(gzStream);
						}
					}
				}
			}
			catch (IOException)
			{
				//ak sa dostavame sem, môže to znamenat, že ďeší nejaký proces tento súbor na tomto pointri číta, skúsime to neskôr..
			}
			catch (Exception)
			{ }
			return new T ();
		}

		/// <summary>
		/// Always returns true. If the pointer file is missing, or it names a file that no longer
		/// exists, reading falls back to the oldest buffer file at position 0 with a count of 0.
		/// </summary>
		private bool GetLastReadFileInfo(out string fileName, out long filePos, out long readItemsCount)
		{
			fileName = "";
			filePos = 0;
			readItemsCount = 0;

			if (File.Exists($"{m_FilePath}{Path.DirectorySeparatorChar}{m_BufferPointerFileName}"))
			{
				using (FileStream fs = new FileStream($"{m_FilePath}{Path.DirectorySeparatorChar}{m_BufferPointerFileName}", FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					try
					{
						BinaryReader reader = new BinaryReader(fs);
						fileName = reader.ReadString();
						filePos = reader.ReadInt64();
						readItemsCount = reader.ReadInt64();
					}
					catch
					{ }
				}
			}
			if (!File.Exists(fileName)) //ak sa súbor z nejakého dôvodu stratll.. začneme čitať najstarším v adresáry
			{
				fileName = GetOldestBufferFileName(m_FilePath, true);
				filePos = 0;
				readItemsCount = 0;
			}
			m_LastFinishedReadFilePos = filePos;
			return true;
		}

		/// <summary>
		/// The pointer file holds a length-prefixed file name, the position and the item count. It
		/// is recreated on every save, and an IOException is ignored.
		/// </summary>
		private void SaveLastReadFileInfo(string fileName, long filePos, long readItemsCount)
		{
			//To treba chrániť pri zmene projektu dáť kazdy svoj súbor zvlášt, bude to začiatok čitania buffra pri spustení
			try
			{
				//nastavím lastreadposu, potrebujem vždy prečitať posledný súbor!
				using (FileStream fs = new FileStream($"{m_FilePath}{Path.DirectorySeparatorChar}{m_BufferPointerFileName}", FileMode.Create, FileAccess.Write, FileShare.Write))
				{
					m_LastReadAndSavedItemsCount = readItemsCount;
					BinaryWriter writer = new BinaryWriter(fs);
					writer.Write(fileName ?? "");
					writer.Write(filePos);
					writer.Write(m_LastReadAndSavedItemsCount);
					writer.Flush();
					m_LastFinishedReadFilePos = filePos;
				}
			}
			catch(IOException)
			{
			}
		}

		/// <summary>
		/// When oldest is true, returns the buffer file with the smallest numeric name, otherwise
		/// the largest. Names that are not numbers are ignored, and "" is returned when nothing
		/// matches or the listing fails.
		/// </summary>
		private string GetOldestBufferFileName(string path, bool oldest)
		{
			string oldestFileName = "";
			long oldestName = oldest ? long.MaxValue : long.MinValue;

			try
			{
				foreach (string file in Directory.GetFiles(path, $"*{m_BufferFileExtension}", SearchOption.TopDirectoryOnly))
				{
					long name;
					if (long.TryParse(Path.GetFileNameWithoutExtension(file), out name))
					{
						if ((oldest && name < oldestName) || (!oldest && name > oldestName))
						{
							oldestName = name;
							oldestFileName = file;
						}
					}
				}
			}
			catch
			{}
			return oldestFileName;
		}

		/// <summary>
		/// Once the read position has reached the end of the current read file, deletes that file,
		/// moves to the oldest remaining file at position 0 and saves that pointer; any error is
		/// ignored.
		/// </summary>
		private void CheckReadBufferFile()
		{
			try
			{
				FileInfo fileInfo = new FileInfo(m_LastReadFileName);

				if (fileInfo != null && m_LastReadFilePos >= GetFileSize(m_LastReadFileName))
				{
					ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Verbose, 0, $"Buffer file {m_LastReadFileName} will be deleted.");
					File.Delete(m_LastReadFileName);
					//Find new FileName to read
					m_LastReadFileName = GetOldestBufferFileName(m_FilePath, true);
					m_LastReadFilePos = 0;
					m_LastReadAndSavedItemsCount = 0;
					SaveLastReadFileInfo(m_LastReadFileName, m_LastReadFilePos, m_LastReadAndSavedItemsCount);
				}
			}
			catch
			{ }
		}

		/// <summary>
		/// Walks the buffer files newest first and deletes each one that would push the kept total
		/// plus one empty slot over the limit. For example, with a 100 KB limit and ten 10240-byte
		/// files, the newest nine are kept, which leaves room for the new file.
		/// </summary>
		private void CheckBufferFilesSize()
		{
			DirectoryInfo df = new DirectoryInfo(m_FilePath);
			long sum = 0;
			try
			{
				FileInfo[] fileInfos = df.GetFiles($"*{m_BufferFileExtension}", SearchOption.TopDirectoryOnly);
				// Names are epoch seconds, so name order matches age as long as the names have the
				// same number of digits.
				Array.Sort(fileInfos, delegate(FileInfo a, FileInfo b) { return a.Name.CompareTo(b.Name); });
				Array.Reverse(fileInfos);
				foreach (FileInfo fInfo in fileInfos)
				{
					var thisFileLength = GetFileSize($"{m_FilePath}{Path.DirectorySeparatorChar}{fInfo.Name}");
					if (sum + thisFileLength + (Math.Max((m_MaxBufferSize * 1024) / (m_SplitFilesCount), m_MinBufferFileSize)) > (m_MaxBufferSize * 1024))
					{
						ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Verbose, 0, $"File {m_FilePath}{Path.DirectorySeparatorChar}{fInfo.Name} exceeds max buffer file size [{thisFileLength} - {sum} : {m_MaxBufferSize}].");
						File.Delete($"{m_FilePath}{Path.DirectorySeparatorChar}{fInfo.Name}");
					}
					else
					{
						sum += thisFileLength;
					}
				}
			}
			catch
			{ }
		}

		/// <summary>
		/// Copies in 32 KB chunks; a positive maxLength stops after that many bytes, and 0 copies
		/// to the end of readStream.
		/// </summary>
		private void ReadWriteStream(Stream readStream, Stream writeStream, long maxLength, bool closeStreams)
		{
			const int chunkSize = 32768; //32kB
			byte[] buffer = new byte[chunkSize];
			int count;
			long bytesReadFromStream = 0;
			while ((count = readStream.Read(buffer, 0, (maxLength > 0) ? Math.Min(buffer.Length, (int)(maxLength - bytesReadFromStream)) : buffer.Length)) > 0 && ((!(maxLength > 0)) || bytesReadFromStream < maxLength))
			{
				writeStream.Write(buffer, 0, count);
				bytesReadFromStream += count;
			}
			if (closeStreams)
			{
				readStream.Close();
				writeStream.Close();
			}
		}

		/// <summary>
		/// Returns whole seconds since the Unix epoch, which are used for file names and record
		/// headers; callers pass UtcNow.
		/// </summary>
		private long GetEpochSeconds(DateTime time)
		{
			long seconds = (long)(time - new DateTime(1970, 1, 1)).TotalSeconds;
			return seconds;
		}

		#region IDataBuffer implementation

		public int MaxBufferSize
		{
			get { return m_MaxBufferSize; }
			set { m_MaxBufferSize = value; }
		}

		//function that reads pointer, then tries to read data from file.. if reading data fails, makes new empty object
		public T GetData()
		{
			string readFileName;
			long readStreamPos;

			// This also reloads m_LastReadAndSavedItemsCount from the pointer file, so calling
			// again before TreatGetDataResponse returns the same record.
			if (GetLastReadFileInfo(out readFileName, out readStreamPos, out m_LastReadAndSavedItemsCount))
			{
				if (File.Exists(readFileName))
				{
					return ReadDataFromFile(readFileName, readStreamPos);
				}
			}
			return new T();
		}

			//function that tries to save data to file
		#endregion
		public bool SaveData(T dataToSave)
		{
			// Returns false when the record could not be written, in which case the item is not
			// buffered.
			return AppendDataToFile(dataToSave, m_LastFileName);
		}

		//function that tells buffer, that data was succesfully sent by JalmeDor, so buffer updates its pointers
		public void TreatGetDataResponse(bool success)
		{
			// A false response changes nothing, so the next GetData returns the same record.
			if (success)
			{
				ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Verbose, 0, $"Buffer file {m_LastReadFileName} successfuly sent to torsarix up to position {m_LastReadFilePos}.");
				// The item count resets to 0 because the whole record is now confirmed.
				SaveLastReadFileInfo(m_LastReadFileName, m_LastReadFilePos, 0);
				CheckReadBufferFile();
			}
		}

		public void SaveSentItemsInfo(long savedItemsCount)
		{
			// For example, counts of 5 and then 3 for one record store 8, which
			// GetLastSentItemsCount returns and GetData reloads.
			ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Verbose, 0, $"{savedItemsCount} items from buffer file {m_LastReadFileName} successfuly sent to torsarix up to position {m_LastReadFilePos}.");
			// The file is not checked for deletion here: the pointer stays at the record start until
			// TreatGetDataResponse confirms the whole record.
			SaveLastReadFileInfo(m_LastReadFileName, m_LastFinishedReadFilePos, m_LastReadAndSavedItemsCount + savedItemsCount);
		}

		//funkcia ktora vrati pocet položiek, ktoré boli poslané, alebo nulu ak sa začia čitať súbory buffers.. t.j. začnu sa posielat naraz
		public long GetLastSentItemsCount()
		{
			return m_LastReadAndSavedItemsCount;
		}

		/// <summary>
		/// Returns 0 for a missing or unreadable file, so a file that has disappeared looks empty.
		/// </summary>
		private long GetFileSize(string fileName)
		{
			try
			{
				// On Unix the length comes from an opened stream rather than from FileInfo.
				var os = Environment.OSVersion;
				if (os.Platform == PlatformID.Unix)
				{
					using (Stream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
					{
						return fileStream.Length;
					}
				}
				else
				{
					FileInfo fileInfo = new FileInfo(fileName);
					return fileInfo.Length;
				}
			}
			catch
			{ }
			return 0;
		}
	}
}
