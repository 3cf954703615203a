/*
 * Reads and writes the file backend's binary format. A file starts with a header: signature, file
 * id, tagged header fields and a data version byte. A collection follows as one deflate-compressed
 * block, and its end position is patched in after writing. UpdateHeader rewrites length fields in
 * place and then stamps a SHA-1 over the content minus the 20-byte hash slot, which
 * VerifyChecksumAndReadAllHeaders recomputes and compares. Below sit little-endian primitives, a
 * compact size prefix, a 31/63-bit file offset encoding and a type-tagged value serializer driven
 * by two static tables; primitives work at the current position, so readers must call them in the
 * writers' order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using RALROVO.Core.Logging;
using System.IO.Compression;

namespace RALROVO.Db.Server.Infrastructure.FileBackend
{
	public static class PersistenceHelpers
	{
		/// <summary>
		/// The low two bits of a size control byte hold one of these values; the upper six bits
		/// carry the count only in the Length6Bits form, are all set in the one- and two-byte
		/// forms, and are zero in the Int32 form.
		/// </summary>
		private enum ArraySize : byte
		{
			Length6Bits = 0,        // size in 6 bits of the start byte (max 63)
			Length6BitsByte = 1,    // + 1 byte
			Length6BitsUInt16 = 2,  // + 2 bytes
			LengthInt32 = 3         // + 4 bytes
		}

		public const string BackupFileExt = ".bak";

		/// <summary>
		/// (2 &lt;&lt; 5) - 1 = 63, the largest count the six upper bits can hold; the one- and
		/// two-byte size forms store count minus 63.
		/// </summary>
		private static readonly int MaxValue6Bits = (2 << (6 - 1)) - 1;

		/// <summary>
		/// Validates the header as LoadCollection does, then skips the 4-byte size and 8-byte
		/// end-position fields and returns the position of the serialized object count. Throws
		/// IOException when the data version is newer than compatibleVersion or the file id differs
		/// from dataName.
		/// </summary>
		public static long GetDataOffset(Stream stream, byte compatibleVersion, string dataName, out HeaderFields headerFields)
		{
			headerFields = null;

			byte version;
			string fileId;
			ReadHeader(stream, out version, out fileId, out headerFields);

			if (version > compatibleVersion)
				throw new IOException("Bad version");

			if (fileId != dataName)
				throw new IOException("Bad format");

			ReadInt32FromStream(stream); // uncompressed collection total size
			ReadInt64FromStream(stream); // offset of the compressed block after the uncompressed collection total size

			return stream.Position;
		}

		/// <summary>
		/// Writes the header, an int32 left as 0, an int64 end-position placeholder, the int32
		/// object count, record type byte 1, and then every item through valueSaver into one
		/// deflate block. The collection is enumerated twice, once for Count and once to save, so
		/// it must yield the same items both times or the stored count will not match the data.
		/// </summary>
		public static void SaveCollection<V>(IEnumerable<V> collection, SaveObjectDelegate<V> valueSaver, Stream stream, byte version, string collectionName, RalrovoTraceSource traceSource)
		{
			DateTime savingStartTime = DateTime.UtcNow;

			// New GUID and timestamp, zeroed content length and preallocated space that
			// UpdateHeader can overwrite in place, and a null permanent file state.
			var headerFields =
				new HeaderFields(
					new Tuple<RcwDbFileHeaderField, object>(RcwDbFileHeaderField.Guid, Guid.NewGuid()),
					new Tuple<RcwDbFileHeaderField, object>(RcwDbFileHeaderField.Timestamp, DateTime.UtcNow),
					new Tuple<RcwDbFileHeaderField, object>(RcwDbFileHeaderField.ContentLength, (long)0),
					new Tuple<RcwDbFileHeaderField, object>(RcwDbFileHeaderField.PreallocatedDiskSpace, (long)0),
					new Tuple<RcwDbFileHeaderField, object>(RcwDbFileHeaderField.PermanentFileState, null)
				);

			WriteHeader(stream, version, collectionName, headerFields);

			WriteInt32ToStream(stream, 0);
			// Remember where the end-position placeholder starts so it can be patched once the
			// compressed size is known.
			long checkPosition = stream.Position;
			WriteInt64ToStream(stream, 0);
			int count;
			WriteInt32ToStream(stream, count = Enumerable.Count(collection)); // serialized number of objects
			stream.WriteByte(1); // record type: compressed only

			long finalPosition;
			// leaveOpen keeps the file stream usable after disposal; disposing the buffered stream
			// and then the deflate stream flushes the last compressed bytes, so stream.Position is
			// only final after both using blocks end.
			using (var deflateStream = new DeflateStream(stream, CompressionMode.Compress, leaveOpen: true))
			using (var bufferedDeflateStream = new BufferedStream(deflateStream, 8192))
			{
				foreach (V item in collection)
					valueSaver(bufferedDeflateStream, item);
			}

			// Patch the placeholder with the absolute position just past the compressed block,
			// then return there so further data can follow this collection.
			finalPosition = stream.Position;
			stream.Position = checkPosition;

			WriteInt64ToStream(stream, finalPosition);
			stream.Position = finalPosition;

			RalrovoTraceSource.TraceEvent(traceSource, System.Diagnostics.TraceEventType.Information, 0, "Bulk saving of {0} took: {1}s [count: {2}]", collectionName, (DateTime.UtcNow - savingStartTime).TotalSeconds, count);
		}

		/// <summary>
		/// Reads the layout written by SaveCollection and calls instanceCreatorAndAdder once per
		/// stored object, passing the decompressing stream, the file's data version and param.
		/// Returns true when at least one of those calls returned true, and false for an empty
		/// collection.
		/// </summary>
		public static bool LoadCollection<T>(CreateObjectAndAddToCollectionDelegate<T> instanceCreatorAndAdder, T param, Stream stream, byte compatibleVersion, string collectionName, RalrovoTraceSource traceSource)
		{
			DateTime loadingStartTime = DateTime.UtcNow;

			byte version;
			string fileId;
			HeaderFields headerFields;

			bool allLoadedSuccessfully = false;

			ReadHeader(stream, out version, out fileId, out headerFields);

			if (version > compatibleVersion)
				throw new IOException("Bad version");

			if (fileId != collectionName)
				throw new IOException("Bad format");

			ReadInt32FromStream(stream); // uncompressed data total size
			// Absolute end of the compressed block, used below to restore the position.
			var positionAfterWholeCompressedBlock = ReadInt64FromStream(stream);
			int numberOfObjects = ReadInt32FromStream(stream); // serialized count

			var recordType = stream.ReadByte();
			// Only record type 1 is accepted; any other byte, including -1 at end of stream,
			// throws.
			if (recordType != 1)
				throw new IOException("Bad format");

			using (var deflateStream = new DeflateStream(stream, CompressionMode.Decompress, leaveOpen: true))
			using (var bufferedDeflateStream = new BufferedStream(deflateStream, 8192))
			{
				for (int i = 0; i < numberOfObjects; i++)
				{
					if (instanceCreatorAndAdder(bufferedDeflateStream, version, param))
						allLoadedSuccessfully = true;
				}
			}

			// The decompressor may read ahead beyond the compressed block, so the position is
			// reset to the stored end to leave the stream at whatever follows.
			stream.Position = positionAfterWholeCompressedBlock;

			RalrovoTraceSource.TraceEvent(traceSource, System.Diagnostics.TraceEventType.Information, 0, "{0} loading took: {1}s [count: {2}]", collectionName, (DateTime.UtcNow - loadingStartTime).TotalSeconds, numberOfObjects);

			return allLoadedSuccessfully;
		}

		/// <summary>
		/// Reads the header written by WriteHeader: 5 signature bytes, a structure version byte, a
		/// file id length byte, the UTF-8 file id, the tagged header fields, and last the one-byte
		/// data version returned in version. A short read or signature mismatch throws
		/// ArgumentException through ThrowInvalidFormatIfFalse.
		/// </summary>
		public static void ReadHeader(Stream stream, out byte version, out string fileId, out HeaderFields headerFields)
		{
			// 128 bytes covers the 7-byte prefix plus any file id of up to 64 bytes, the limit
			// WriteHeader enforces.
			byte[] buffer = new byte[128];

			int readSize = stream.Read(buffer, 0, 7);

			bool signatureCheckOk = (readSize == 7) && buffer[0] == 'R' && buffer[1] == 'C' && buffer[2] == 'W' && buffer[3] == 'D' && buffer[4] == 'B';
			byte expectedStructureVersion = buffer[5];

			ThrowInvalidFormatIfFalse(signatureCheckOk);

			int fileIdSize = buffer[6];

			readSize = stream.Read(buffer, 0, fileIdSize);

			ThrowInvalidFormatIfFalse(readSize == fileIdSize);

			fileId = Encoding.UTF8.GetString(buffer, 0, readSize);

			headerFields = HeaderFields.ReadFromStream(stream);

			readSize = stream.Read(buffer, 0, 1);

			ThrowInvalidFormatIfFalse(readSize == 1);

			version = buffer[0];
		}

		internal static void ThrowInvalidFormatIfFalse(bool ok)
		{
			if (!ok) throw new ArgumentException("Invalid file format.");
		}

		/// <summary>
		/// Writes the signature, structure version 1, the file id length and the UTF-8 file id as
		/// one block, then the header fields, then the data version byte. Returns the size of that
		/// first block, 7 plus the id length; a 3-byte id gives 10. Ids over 64 UTF-8 bytes are
		/// rejected so they fit the buffer and the single length byte.
		/// </summary>
		public static long WriteHeader(Stream stream, byte version, string fileId, HeaderFields headerFields)
		{
			if (stream == null)
			{
				throw new ArgumentNullException("stream");
			}

			byte[] fileIdAsciiByteArray = Encoding.UTF8.GetBytes(fileId);
			if (fileIdAsciiByteArray == null)
			{
				throw new ArgumentNullException("fileId");
			}

			if (fileIdAsciiByteArray.Length > 64)
			{
				throw new ArgumentOutOfRangeException("fileId", "too long");
			}

			int relativeOffset;

			byte[] buffer = new byte[128];

			// 5 signature
			buffer[0] = (byte)'R';
			buffer[1] = (byte)'C';
			buffer[2] = (byte)'W';
			buffer[3] = (byte)'D';
			buffer[4] = (byte)'B';

			// 1 structure version
			buffer[5] = 1;

			// 1 file id size
			buffer[6] = (byte)fileIdAsciiByteArray.Length;

			relativeOffset = 7;

			// fileIdSize file id as ascii byte array (fileId)
			for (int i = 0; i < fileIdAsciiByteArray.Length; i++)
			{
				buffer[relativeOffset++] = fileIdAsciiByteArray[i];
			}

			stream.Write(buffer, 0, relativeOffset);
			HeaderFields.SaveToStream(headerFields, stream);

			// 1 version
			buffer[0] = version;
			stream.Write(buffer, 0, 1);

			return relativeOffset;
		}

		/// <summary>
		/// Overwrites content length and preallocated space in place, then, if the header has a
		/// SHA-1 field, hashes bytes 0 to contentLength minus the 20-byte hash slot and stores the
		/// digest. The hash must come last so it covers the new length values. Fields absent from
		/// the header are skipped, because GetHeaderFieldOffset returns -1 for them.
		/// </summary>
		public static void UpdateHeader(Stream stream, long contentLength, long preallocatedDiskSpace)
		{
			long contentLengthOffset = GetHeaderFieldOffset(stream, RcwDbFileHeaderField.ContentLength);
			if (contentLengthOffset > 0)
			{
				stream.Position = contentLengthOffset;
				WriteInt64ToStream(stream, contentLength);
			}

			long preallocatedDiskSpaceOffset = GetHeaderFieldOffset(stream, RcwDbFileHeaderField.PreallocatedDiskSpace);
			if (preallocatedDiskSpaceOffset > 0)
			{
				stream.Position = preallocatedDiskSpaceOffset;
				WriteInt64ToStream(stream, preallocatedDiskSpace);
			}

			long sha1ChecksumOffset = GetHeaderFieldOffset(stream, RcwDbFileHeaderField.Sha1Checksum);
			if (sha1ChecksumOffset > 0)
			{
				byte[] sha1 = CalculateSha1Checksum(stream, sha1ChecksumOffset, contentLength);
				stream.Position = sha1ChecksumOffset;
				stream.Write(sha1, 0, sha1.Length);
			}
		}

		/// <summary>
		/// Rereads the header from position 0, recomputes the SHA-1 over the stored content length
		/// with the hash slot excluded, and compares it byte by byte with the stored digest. A
		/// missing stored digest or any length or byte mismatch throws ArgumentException; otherwise
		/// the parsed header fields are returned.
		/// </summary>
		public static HeaderFields VerifyChecksumAndReadAllHeaders(Stream stream)
		{
			stream.Position = 0;

			byte version;
			string fileId;

			HeaderFields headerFields;
			ReadHeader(stream, out version, out fileId, out headerFields);

			byte[] calculatedSha1 = CalculateSha1Checksum(stream, headerFields.ChecksumOffsetInTheReadStream, headerFields.GetValue<long>(RcwDbFileHeaderField.ContentLength));
			byte[] storedSha1 = headerFields.GetValue<byte[]>(RcwDbFileHeaderField.Sha1Checksum);
			bool sha1Ok = false;

			if ((calculatedSha1 != null) && (storedSha1 != null) && (calculatedSha1.Length == storedSha1.Length))
			{
				sha1Ok = true;
				for (int i = 0; i < calculatedSha1.Length; i++)
				{
					if (calculatedSha1[i] != storedSha1[i])
					{
						sha1Ok = false;
						break;
					}
				}
			}

			ThrowInvalidFormatIfFalse(sha1Ok);

			return headerFields;
		}

		/// <summary>
		/// Hashes bytes from 0 up to contentLength, skipping the 20 bytes at checksumOffset; reads
		/// are cut at checksumOffset so the skip lands exactly on the slot. Example: checksumOffset
		/// 40 and contentLength 100 hash bytes 0-39 and 60-99, 80 bytes in all. The stream position
		/// is left where the last read ended.
		/// </summary>
		private static byte[] CalculateSha1Checksum(Stream stream, long checksumOffset, long contentLength)
		{
			using (SHA1Managed sha1Managed = new SHA1Managed())
			{
				long offset = 0;

				byte[] buffer = new byte[16384];

				while (true)
				{
					// Jump over the stored hash so the digest never depends on its own value.
					if (offset == checksumOffset)
					{
						offset += 20; // hash length
					}

					// Reads are capped at contentLength, so offset reaches it exactly and equality
					// ends the loop.
					if (offset == contentLength)
					{
						break;
					}

					stream.Position = offset;

					int readSize;

					if (offset < checksumOffset)
					{
						// End this chunk at the hash slot so the next pass can skip it.
						readSize = (int)Math.Min(16384, (checksumOffset - offset));
					}
					else if (offset < contentLength)
					{
						readSize = (int)Math.Min(16384, (contentLength - offset));
					}
					else
					{
						throw new InvalidOperationException("Cannot be here -> implementation bug.");
					}

					ThrowInvalidFormatIfFalse(stream.Read(buffer, 0, readSize) == readSize);

					sha1Managed.TransformBlock(buffer, 0, readSize, null, 0);

					offset += readSize;
				}

				// An empty final block completes the digest of everything passed to
				// TransformBlock.
				sha1Managed.TransformFinalBlock(buffer, 0, 0); // finalize the hash

				return sha1Managed.Hash;
			}
		}

		/// <summary>
		/// Walks the tagged header fields from the file start and returns the absolute position of
		/// the requested field's value bytes, or -1 when the 255 end tag comes first. Non-matching
		/// fields are skipped by their fixed value size: 16 for the GUID, 8 for the long and
		/// timestamp fields, 20 for SHA-1. Any other tag id throws, so the walk only passes tags
		/// listed in the switch.
		/// </summary>
		private static long GetHeaderFieldOffset(Stream stream, RcwDbFileHeaderField headerFieldId)
		{
			byte[] buffer = new byte[256];

			// Position 6 is the file id length byte, after the 5 signature bytes and the structure
			// version.
			stream.Position = 6;
			ThrowInvalidFormatIfFalse(stream.Read(buffer, 0, 1) == 1);
			int fileIdSize = buffer[0];
			ThrowInvalidFormatIfFalse(stream.Read(buffer, 0, fileIdSize) == fileIdSize);

			while (true)
			{
				ThrowInvalidFormatIfFalse(stream.Read(buffer, 0, 1) == 1);

				if (buffer[0] == 255)
				{
					// end of header fields, not found
					return -1;
				}

				if ((byte)headerFieldId == buffer[0])
				{
					// The tag byte was just consumed, so the current position is the first byte of
					// the field's value.
					return stream.Position;
				}

				switch ((RcwDbFileHeaderField)buffer[0])
				{
					case RcwDbFileHeaderField.Guid:
						stream.Seek(16, SeekOrigin.Current);
						break;

					case RcwDbFileHeaderField.ContentLength:
					case RcwDbFileHeaderField.Timestamp:
					case RcwDbFileHeaderField.PreallocatedDiskSpace:
					case RcwDbFileHeaderField.PermanentFileContentLength:
					case RcwDbFileHeaderField.PermanentFilePreallocatedSpace:
					case RcwDbFileHeaderField.ValuesTotal:
					case RcwDbFileHeaderField.ValuesUncompressed:
						stream.Seek(8, SeekOrigin.Current);
						break;

					case RcwDbFileHeaderField.Sha1Checksum:
						stream.Seek(20, SeekOrigin.Current);
						break;

					default: ThrowInvalidFormatIfFalse(false); // throw
						break;
				}
			}
		}

		/// <summary>
		/// Calls FreeInfrastructure on the source, copies the file set to BaseFileName plus .bak,
		/// then opens the copy and verifies its SHA-1. A checksum failure surfaces as the
		/// ArgumentException from VerifyChecksumAndReadAllHeaders; only the copy is checked.
		/// </summary>
		public static void CreateBackupCopyAndVerifyChecksums(PreallocatedFileSet stream)
		{
			string backupUpFileName = stream.BaseFileName + BackupFileExt;

			stream.FreeInfrastructure();

			stream.Copy(stream.BasePath, backupUpFileName);

			using (var preallocatedFileSetRank = new PreallocatedFileSet(stream.BasePath, backupUpFileName, false, 1024 * 1024, 1024 * 1024))
			{
				// verify checksums for backup only
				VerifyChecksumAndReadAllHeaders(preallocatedFileSetRank);
			}
		}

		/// <summary>
		/// Decodes the prefix written by WriteArraySizeToStream, with the form chosen by the
		/// control byte's low two bits. Examples: 0x28 gives 40 &gt;&gt; 2 = 10; 0xFD then byte 37
		/// gives 63 + 37 = 100; 0xFE then uint16 937 gives 1000.
		/// </summary>
		public static int ReadArraySizeFromStream(Stream stream)
		{
			var controlByte = ReadByteFromStream(stream);
			ArraySize arraySizeLength = (ArraySize)((byte)(controlByte & 0x3));
			int result = 0;

			// 6 bits of total size 
			if (arraySizeLength == ArraySize.Length6Bits)
			{
				result = controlByte >> 2;
				return result;
			}

			// take 6 bits + 8 next bits
			if (arraySizeLength == ArraySize.Length6BitsByte)
			{
				result = ReadByteFromStream(stream);
				return MaxValue6Bits + result;
			}

			// take 6 bits + 16 next bits
			if (arraySizeLength == ArraySize.Length6BitsUInt16)
			{
				result = ReadUInt16FromStream(stream);
				return MaxValue6Bits + result;
			}

			if (arraySizeLength == ArraySize.LengthInt32)
			{
				result = ReadInt32FromStream(stream);
				return result;
			}

			throw new NotSupportedException("Unknown ArraySize value appeared");
		}

		/// <summary>
		/// Picks the shortest form: one byte for 0-63, two bytes for 64-318, three bytes for
		/// 319-65598, otherwise control byte 3 plus a full int32 (five bytes). Negative counts
		/// throw ArgumentException.
		/// </summary>
		public static void WriteArraySizeToStream(Stream stream, int count)
		{
			if (count < 0)
			{
				throw new ArgumentException("Count must be >= 0");
			}

			byte controlByte = 0;

			// length can be serialized in 6 bits

			if (count <= MaxValue6Bits)
			{
				controlByte = (byte)ArraySize.Length6Bits;

				// put count into six bits
				controlByte |= (byte)(count << 2);

				WriteByteToStream(stream, controlByte);
				return;
			}

			// length needs max 8+6 bits to be serialized
			if (count <= MaxValue6Bits + byte.MaxValue)
			{
				controlByte = (byte)ArraySize.Length6BitsByte;
				// set 6 bits (max value)
				controlByte |= (byte)(MaxValue6Bits << 2);

				// subtract max value in 6 bits
				count -= MaxValue6Bits;

				// Example: 100 becomes control byte 0xFD (form 1, six bits all set) followed by
				// the byte 37.
				WriteByteToStream(stream, controlByte);
				WriteByteToStream(stream, (byte)count); // store the rest as single byte

				return;
			}

			// length needs max 16+6 bits to be serialized
			if (count <= MaxValue6Bits + ushort.MaxValue)
			{
				controlByte = (byte)ArraySize.Length6BitsUInt16;
				// set 6 bits (max value)
				controlByte |= (byte)(MaxValue6Bits << 2);

				// subtract max value in 6 bits
				count -= MaxValue6Bits;

				WriteByteToStream(stream, controlByte);
				WriteUInt16ToStream(stream, (ushort)count); // store as uint16

				return;
			}

			controlByte = (byte)ArraySize.LengthInt32;
			WriteByteToStream(stream, controlByte);
			WriteInt32ToStream(stream, count); // store as int32 (4 bytes)
		}

		/// <summary>
		/// Back-patches a 4-byte little-endian slot at updateOffset with the current position, then
		/// restores that position so writing continues. Offset 0 is refused because the file begins
		/// with the header signature.
		/// </summary>
		public static void WriteStreamPositionUInt32AndGoBack(Stream stream, long updateOffset)
		{
			long lastOffset = stream.Position;

			if (0 == updateOffset)
			{
				throw new ArgumentException("Impossible to damage header at offset 0.");
			}

			stream.Position = updateOffset;
			WriteUInt32ToStream(stream, (uint)lastOffset);

			stream.Position = lastOffset;
		}

		/// <summary>
		/// True when the offset needs more than 31 bits: 2147483647 gives false, 2147483648 shifts
		/// to 1 and gives true. This is the same test WriteFileOffsetToStream checks against
		/// expectedLongOffset.
		/// </summary>
		public static bool NeedsLongOffset(long fileOffset)
		{
			return (int)(fileOffset >> 31) != 0;
		}

		/// <summary>
		/// Reads a 4-byte word whose top bit flags the long form; its low 31 bits are the offset's
		/// low part and, in the long form, a second int32 holds the bits from 31 upward. A flag
		/// that disagrees with expectedLongOffset throws, so reader and writer must agree on the
		/// form.
		/// </summary>
		public static long ReadFileOffsetFromStream(Stream stream, bool expectedLongOffset)
		{
			int i = ReadInt32FromStream(stream);
			bool longOffset = (i & int.MinValue) == int.MinValue;

			if (longOffset != expectedLongOffset)
				throw new InvalidOperationException("Long file offset mismatch.");

			if (longOffset)
			{
				i &= int.MaxValue;
				// Example: words 0x80000005 and 2 give (2 << 31) | 5 = 4294967301.
				return (((long)ReadInt32FromStream(stream)) << 31) | ((uint)i);
			}

			return i;
		}

		/// <summary>
		/// Inverse of ReadFileOffsetFromStream: offsets below 2^31 take 4 bytes and larger ones 8,
		/// with bit 31 of the first word as the marker. Example: 4294967301 has low 31 bits 5 and
		/// high part 2, written as 0x80000005 then 2.
		/// </summary>
		public static void WriteFileOffsetToStream(Stream stream, long fileOffset, bool expectedLongOffset)
		{
			int i = (int)fileOffset;
			i &= int.MaxValue;

			int msb = (int)(fileOffset >> 31);
			bool longOffset = msb != 0;

			if ((msb != 0) != expectedLongOffset)
				throw new InvalidOperationException("Long file offset mismatch.");

			if (longOffset)
			{
				i |= int.MinValue;

				WriteInt32ToStream(stream, i);
				WriteInt32ToStream(stream, msb);
			}
			else
				WriteInt32ToStream(stream, i);
		}


		/// <summary>
		/// Little-endian: the byte at offset is the least significant.
		/// </summary>
		public static ushort ReadUInt16FromBuffer(byte[] buffer, int offset)
		{
			return (ushort)(buffer[offset] | buffer[offset + 1] << 8);
		}

		public static uint ReadUInt32FromBuffer(byte[] buffer, int offset)
		{
			return (uint)(buffer[offset] | buffer[offset + 1] << 8 | buffer[offset + 2] << 16 | buffer[offset + 3] << 24);
		}

		public static int ReadInt32FromBuffer(byte[] buffer, int offset)
		{
			return buffer[offset] | buffer[offset + 1] << 8 | buffer[offset + 2] << 16 | buffer[offset + 3] << 24;
		}

		/// <summary>
		/// Only 0 and 1 are valid; any other byte, or -1 at end of stream, throws, which is
		/// stricter than BoolDeserializer.
		/// </summary>
		public static bool ReadBooleanFromStream(Stream stream)
		{
			int ret = stream.ReadByte();

			if (ret == 1)
				return true;
			else if (ret == 0)
				return false;
			else
				throw new InvalidOperationException("Reading of boolean failed.");
		}

		/// <summary>
		/// Turns the -1 end-of-stream result into an exception instead of returning a byte.
		/// </summary>
		public static byte ReadByteFromStream(Stream stream)
		{
			int value = stream.ReadByte();
			if (value == -1)
			{
				throw new InvalidOperationException("Reading of byte failed.");
			}

			return (byte)value;
		}

		public static ushort ReadUInt16FromStream(Stream stream)
		{
			byte[] buffer = new byte[2];
			stream.Read(buffer, 0, 2);
			return ReadUInt16FromBuffer(buffer, 0);
		}

		public static uint ReadUInt32FromStream(Stream stream)
		{
			byte[] buffer = new byte[4];
			stream.Read(buffer, 0, 4);
			return ReadUInt32FromBuffer(buffer, 0);
		}

		public static int ReadInt32FromStream(Stream stream)
		{
			byte[] buffer = new byte[4];
			stream.Read(buffer, 0, 4);
			return ReadInt32FromBuffer(buffer, 0);
		}

		public static long ReadInt64FromBuffer(byte[] buffer, int offset)
		{
			// Each 32-bit half goes through uint before widening so the low half's sign bit cannot
			// spread into the high 32 bits.
			return (long)((ulong)((uint)(buffer[offset] | buffer[offset + 1] << 8 | buffer[offset + 2] << 16 | buffer[offset + 3] << 24)) |
						((ulong)((uint)(buffer[offset + 4] | buffer[offset + 5] << 8 | buffer[offset + 6] << 16 | buffer[offset + 7] << 24))) << 32);
		}

		public static long ReadInt64FromStream(Stream stream)
		{
			byte[] buffer = new byte[8];
			stream.Read(buffer, 0, 8);
			return ReadInt64FromBuffer(buffer, 0);
		}

		/// <summary>
		/// Writers store the least significant byte first, matching the Read*FromBuffer methods.
		/// </summary>
		public static void WriteUInt16ToBuffer(byte[] buffer, int offset, ushort w)
		{
			buffer[offset] = (byte)(w & 0xFF);
			buffer[offset + 1] = (byte)((w >> 8) & 0xFF);
		}

		public static void WriteUInt32ToBuffer(byte[] buffer, int offset, uint dw)
		{
			buffer[offset] = (byte)(dw & 0xFF);
			buffer[offset + 1] = (byte)((dw >> 8) & 0xFF);
			buffer[offset + 2] = (byte)((dw >> 16) & 0xFF);
			buffer[offset + 3] = (byte)((dw >> 24) & 0xFF);
		}

		public static void WriteInt32ToBuffer(byte[] buffer, int offset, int i)
		{
			buffer[offset] = (byte)(i & 0xFF);
			buffer[offset + 1] = (byte)((i >> 8) & 0xFF);
			buffer[offset + 2] = (byte)((i >> 16) & 0xFF);
			buffer[offset + 3] = (byte)((i >> 24) & 0xFF);
		}

		public static void WriteInt64ToBuffer(byte[] buffer, int offset, long l)
		{
			buffer[offset] = (byte)(l & 0xFF);
			buffer[offset + 1] = (byte)((l >> 8) & 0xFF);
			buffer[offset + 2] = (byte)((l >> 16) & 0xFF);
			buffer[offset + 3] = (byte)((l >> 24) & 0xFF);
			buffer[offset + 4] = (byte)((l >> 32) & 0xFF);
			buffer[offset + 5] = (byte)((l >> 40) & 0xFF);
			buffer[offset + 6] = (byte)((l >> 48) & 0xFF);
			buffer[offset + 7] = (byte)((l >> 56) & 0xFF);
		}

		public static void WriteBooleanToStream(Stream stream, bool b)
		{
			int value = b == true ? 1 : 0;
			stream.WriteByte((byte)value);
		}

		public static void WriteByteToStream(Stream stream, byte b)
		{
			byte[] buffer = new byte[1];
			buffer[0] = b;

			stream.Write(buffer, 0, buffer.Length);
		}

		public static void WriteUInt16ToStream(Stream stream, ushort w)
		{
			byte[] buffer = new byte[2];

			WriteUInt16ToBuffer(buffer, 0, w);
			stream.Write(buffer, 0, buffer.Length);
		}

		public static void WriteUInt32ToStream(Stream stream, uint dw)
		{
			byte[] buffer = new byte[4];

			WriteUInt32ToBuffer(buffer, 0, dw);
			stream.Write(buffer, 0, buffer.Length);
		}

		public static void WriteInt32ToStream(Stream stream, int i)
		{
			byte[] buffer = new byte[4];

			WriteInt32ToBuffer(buffer, 0, i);
			stream.Write(buffer, 0, buffer.Length);
		}

		public static void WriteInt64ToStream(Stream stream, long l)
		{
			byte[] buffer = new byte[8];

			WriteInt64ToBuffer(buffer, 0, l);
			stream.Write(buffer, 0, buffer.Length);
		}

		/// <summary>
		/// Compact size prefix then UTF-8 bytes; a null written by WriteSizeStringToStream was
		/// stored as empty and reads back as an empty string.
		/// </summary>
		public static string ReadSizeStringFromStream(Stream stream)
		{
			int count = ReadArraySizeFromStream(stream);

			byte[] buffer = new byte[count];
			stream.Read(buffer, 0, count);
			return Encoding.UTF8.GetString(buffer);
		}

		public static void WriteSizeStringToStream(Stream stream, string s)
		{
			byte[] buffer = Encoding.UTF8.GetBytes(s ?? "");
			WriteArraySizeToStream(stream, buffer.Length);
			stream.Write(buffer, 0, buffer.Length);
		}

		/// <summary>
		/// Pairs with WriteStringToStream, which uses a fixed 4-byte length prefix instead of the
		/// compact one.
		/// </summary>
		public static string ReadStringFromStream(Stream stream)
		{
			int count = ReadInt32FromStream(stream);

			byte[] buffer = new byte[count];
			stream.Read(buffer, 0, count);
			return Encoding.UTF8.GetString(buffer);
		}

		public static void WriteStringToStream(Stream stream, string s)
		{
			if (s == null) { s = String.Empty; }
			byte[] buffer = Encoding.UTF8.GetBytes(s);
			WriteInt32ToStream(stream, buffer.Length);
			stream.Write(buffer, 0, buffer.Length);
		}

		/// <summary>
		/// The buffer must have room for 4 plus the UTF-8 byte count after offset; newOffset points
		/// just past the written bytes, e.g. offset 10 with "abc" gives 17.
		/// </summary>
		public static void WriteStringToBuffer(byte[] buffer, int offset, string s, out int newOffset)
		{
			if (s == null) { s = String.Empty; }
			byte[] tempBuffer = Encoding.UTF8.GetBytes(s);
			WriteInt32ToBuffer(buffer, offset, tempBuffer.Length);
			Array.Copy(tempBuffer, 0, buffer, offset + 4, tempBuffer.Length);
			newOffset = offset + 4 + tempBuffer.Length;
		}

		/// <summary>
		/// 16 bytes in Guid.ToByteArray order, matching WriteGuidToStream.
		/// </summary>
		public static Guid ReadGuidFromStream(Stream stream)
		{
			byte[] buffer = new byte[16];
			stream.Read(buffer, 0, buffer.Length);
			return new Guid(buffer);
		}

		public static void WriteGuidToStream(Stream stream, Guid g)
		{
			byte[] buffer = g.ToByteArray();
			stream.Write(buffer, 0, buffer.Length);
		}

		/// <summary>
		/// Int32 length prefix then the bytes; a null array was written as length 0 and reads back
		/// as an empty array.
		/// </summary>
		public static byte[] ReadByteArrayFromStream(Stream stream)
		{
			int count = ReadInt32FromStream(stream);

			byte[] buffer = new byte[count];
			stream.Read(buffer, 0, count);
			return buffer;
		}

		public static void WriteByteArrayToStream(Stream stream, byte[] arr)
		{
			if (arr == null) { arr = new byte[0]; }
			WriteInt32ToStream(stream, arr.Length);
			stream.Write(arr, 0, arr.Length);
		}

		/// <summary>
		/// Maps a value's exact runtime type to the writer that emits its type tag and payload.
		/// </summary>
		private static Dictionary<Type, ValueSerializerDelegate> m_ValueSerializationMapping = new Dictionary<Type, ValueSerializerDelegate>();

		/// <summary>
		/// Maps a type tag byte to the reader for its payload; DeserializeValue consumes the tag
		/// itself first.
		/// </summary>
		private static Dictionary<byte, ValueDeserializerDelegate> m_ValueDeserializationMapping = new Dictionary<byte, ValueDeserializerDelegate>();

		/// <summary>
		/// Tags stored as the first byte of each serialized value; changing them makes existing
		/// data unreadable.
		/// </summary>
		const byte SerializedType_Double = 0x1;
		const byte SerializedType_String = 0x2;
		const byte SerializedType_Bool = 0x3;
		const byte SerializedType_Int64 = 0x4;
		const byte SerializedType_ByteArray = 0x5;
		const byte SerializedType_DateTime = 0x6;

		/// <summary>
		/// Fills both tables once; afterwards they are only read, and each tag pairs with the
		/// serializer of the same type.
		/// </summary>
		static PersistenceHelpers()
		{
			m_ValueSerializationMapping.Add(typeof(double), DoubleSerializer);
			m_ValueSerializationMapping.Add(typeof(string), StringSerializer);
			m_ValueSerializationMapping.Add(typeof(bool), BoolSerializer);
			m_ValueSerializationMapping.Add(typeof(long), Int64Serializer);
			m_ValueSerializationMapping.Add(typeof(byte[]), ByteArraySerializer);
			m_ValueSerializationMapping.Add(typeof(DateTime), DateTimeSerializer);

			m_ValueDeserializationMapping.Add(SerializedType_Double, DoubleDeserializer);
			m_ValueDeserializationMapping.Add(SerializedType_String, StringDeserializer);
			m_ValueDeserializationMapping.Add(SerializedType_Bool, BoolDeserializer);
			m_ValueDeserializationMapping.Add(SerializedType_Int64, Int64Deserializer);
			m_ValueDeserializationMapping.Add(SerializedType_ByteArray, ByteArrayDeserializer);
			m_ValueDeserializationMapping.Add(SerializedType_DateTime, DateTimeDeserializer);
		}

		/// <summary>
		/// Grows the caller's scratch buffer to at least size bytes; a new array is allocated
		/// without copying old contents, and a larger buffer is kept as is.
		/// </summary>
		public static void EnsureBufferSize(ref byte[] buffer, int size)
		{
			if (buffer == null || buffer.Length < size)
				buffer = new byte[size];
		}

		/// <summary>
		/// Tag 0x1 plus 8 bytes from BitConverter, which follow the machine's byte order rather
		/// than the fixed little-endian order of the integer helpers.
		/// </summary>
		private static void DoubleSerializer(Stream stream, ref byte[] buffer, object value)
		{
			EnsureBufferSize(ref buffer, 9);

			byte[] dbl = BitConverter.GetBytes((double)value);
			buffer[0] = SerializedType_Double;
			buffer[1] = dbl[0];
			buffer[2] = dbl[1];
			buffer[3] = dbl[2];
			buffer[4] = dbl[3];
			buffer[5] = dbl[4];
			buffer[6] = dbl[5];
			buffer[7] = dbl[6];
			buffer[8] = dbl[7];

			stream.Write(buffer, 0, 9);
		}

		/// <summary>
		/// Tag byte first, then the int32-length UTF-8 string written directly to the stream.
		/// </summary>
		private static void StringSerializer(Stream stream, ref byte[] buffer, object value)
		{
			EnsureBufferSize(ref buffer, 1);

			buffer[0] = SerializedType_String;
			stream.Write(buffer, 0, 1);
			PersistenceHelpers.WriteStringToStream(stream, (string)value);
		}

		private static void BoolSerializer(Stream stream, ref byte[] buffer, object value)
		{
			EnsureBufferSize(ref buffer, 2);

			buffer[0] = SerializedType_Bool;
			buffer[1] = (byte)(((bool)value) ? 1 : 0);

			stream.Write(buffer, 0, 2);
		}

		private static void Int64Serializer(Stream stream, ref byte[] buffer, object value)
		{
			PersistenceHelpers.EnsureBufferSize(ref buffer, 9);

			buffer[0] = SerializedType_Int64;
			PersistenceHelpers.WriteInt64ToBuffer(buffer, 1, (long)value);

			stream.Write(buffer, 0, 9);
		}

		/// <summary>
		/// 10 bytes: tag, kind byte (1 UTC, 2 local, 0 otherwise) and the 8-byte little-endian tick
		/// count.
		/// </summary>
		private static void DateTimeSerializer(Stream stream, ref byte[] buffer, object value)
		{
			EnsureBufferSize(ref buffer, 10);

			DateTime dt = (DateTime)value;

			buffer[0] = SerializedType_DateTime;
			switch (dt.Kind)
			{
				case DateTimeKind.Utc:
					buffer[1] = 1;
					break;

				case DateTimeKind.Local:
					buffer[1] = 2;
					break;

				default:
					buffer[1] = 0;
					break;
			}

			PersistenceHelpers.WriteInt64ToBuffer(buffer, 2, dt.Ticks);
			stream.Write(buffer, 0, 10);
		}

		private static void ByteArraySerializer(Stream stream, ref byte[] buffer, object value)
		{
			EnsureBufferSize(ref buffer, 1);

			buffer[0] = SerializedType_ByteArray;
			stream.Write(buffer, 0, 1);
			PersistenceHelpers.WriteByteArrayToStream(stream, (byte[])value);
		}

		/// <summary>
		/// Payload readers run after DeserializeValue has read the tag, so they start at the value
		/// itself.
		/// </summary>
		private static object DoubleDeserializer(Stream stream, ref byte[] buffer)
		{
			EnsureBufferSize(ref buffer, 8);

			stream.Read(buffer, 0, 8);

			return BitConverter.ToDouble(buffer, 0);
		}

		private static object StringDeserializer(Stream stream, ref byte[] buffer)
		{
			return PersistenceHelpers.ReadStringFromStream(stream);
		}

		/// <summary>
		/// Any non-zero byte reads as true.
		/// </summary>
		private static object BoolDeserializer(Stream stream, ref byte[] buffer)
		{
			EnsureBufferSize(ref buffer, 1);

			stream.Read(buffer, 0, 1);

			return buffer[0] != 0;
		}

		private static object Int64Deserializer(Stream stream, ref byte[] buffer)
		{
			PersistenceHelpers.EnsureBufferSize(ref buffer, 8);

			stream.Read(buffer, 0, 8);

			return PersistenceHelpers.ReadInt64FromBuffer(buffer, 0);
		}

		/// <summary>
		/// Reads the kind byte and ticks in one 9-byte read; unknown kind bytes become Unspecified.
		/// </summary>
		private static object DateTimeDeserializer(Stream stream, ref byte[] buffer)
		{
			EnsureBufferSize(ref buffer, 9);

			stream.Read(buffer, 0, 9);

			DateTimeKind kind;

			switch (buffer[0])
			{
				case 1:
					kind = DateTimeKind.Utc;
					break;

				case 2:
					kind = DateTimeKind.Local;
					break;

				default:
					kind = DateTimeKind.Unspecified;
					break;
			}

			return new DateTime(PersistenceHelpers.ReadInt64FromBuffer(buffer, 1), kind);
		}

		private static object ByteArrayDeserializer(Stream stream, ref byte[] buffer)
		{
			return PersistenceHelpers.ReadByteArrayFromStream(stream);
		}

		/// <summary>
		/// Lookup uses the exact runtime type, so only double, string, bool, long, byte[] and
		/// DateTime are accepted; an int or other type throws ArgumentException, and a null value
		/// fails at GetType. buffer is passed by ref so a grown scratch buffer returns to the
		/// caller for reuse.
		/// </summary>
		public static void SerializeValue(Stream stream, ref byte[] buffer, object value)
		{
			ValueSerializerDelegate serializer;

			m_ValueSerializationMapping.TryGetValue(value.GetType(), out serializer);

			if (serializer == null)
				throw new ArgumentException(
					string.Format("Serialization of {0} is not supported.", value.GetType()));

			serializer(stream, ref buffer, value);
		}

		/// <summary>
		/// Reads the one-byte type tag into buffer, then lets the matching reader consume the
		/// payload; a failed read or unknown tag throws ArgumentException.
		/// </summary>
		public static object DeserializeValue(Stream stream, ref byte[] buffer)
		{
			EnsureBufferSize(ref buffer, 1);

			if (stream.Read(buffer, 0, 1) != 1)
				throw new ArgumentException("Read failed.");

			ValueDeserializerDelegate deserializer;

			m_ValueDeserializationMapping.TryGetValue(buffer[0], out deserializer);

			if (deserializer == null)
				throw new ArgumentException(
					string.Format("Deserialization of type ID {0} is not supported.", buffer[0]));

			return deserializer(stream, ref buffer);
		}
	}
}
