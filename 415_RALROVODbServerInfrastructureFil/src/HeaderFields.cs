/*
 * Encodes and decodes a small tagged binary header. Each field is one tag byte, the
 * RcwDbFileHeaderField value, followed by a fixed-size payload, and the list ends with a 0xFF
 * byte. SaveToStream builds the whole header in a 2000-byte buffer and writes it in one call.
 * ReadFromStream reads tags one at a time until 0xFF, rebuilds the same field/value pairs and
 * records where the SHA-1 bytes sit in the stream. GetValue looks fields up by tag and casts the
 * stored object to the caller's type, so writers must supply values of the exact types the switch
 * casts to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using RALROVO.Db.Server.Infrastructure.Variables;
using RALROVO.Db.Server.Shared;

namespace RALROVO.Db.Server.Infrastructure.FileBackend
{
    /// <summary>
    /// Object describing collection and values for field headers
    /// Guid
    /// ContentLength
    /// Timestamp
    /// Sha1Checksum
    /// </summary>
    public class HeaderFields
    {
        /// <summary>
        /// Pairs of tag and boxed value kept in written order; duplicates are allowed and GetValue
        /// returns the first match.
        /// </summary>
        private Tuple<RcwDbFileHeaderField, object>[] m_HeaderFields;
        /// <summary>
        /// Stream position of the first of the 20 checksum bytes; it is set only by ReadFromStream
        /// when it meets a Sha1Checksum tag and otherwise stays 0.
        /// </summary>
        private long m_ChecksumOffsetInTheReadStream; 
        internal long ChecksumOffsetInTheReadStream
        {
            get { return m_ChecksumOffsetInTheReadStream; } 
        }

        /// <summary>
        /// A call with a single null argument stores a null array, which SaveToStream treats as
        /// empty and GetValue answers with default(T).
        /// </summary>
        public HeaderFields(params Tuple<RcwDbFileHeaderField, object>[] headerFields)
        {
            m_HeaderFields = headerFields;
        }

        public static void SaveToStream(HeaderFields headerFields, Stream stream)
        {
            // A null header is written as a lone 0xFF terminator, one byte in total. The
            // null-array case on the next line replaces the array on the caller's own object.
            if (headerFields == null)
            {
                headerFields = new HeaderFields(new Tuple<RcwDbFileHeaderField, object>[] { });
            }
            if (headerFields.m_HeaderFields == null) headerFields.m_HeaderFields = new Tuple<RcwDbFileHeaderField, object>[] { }; 
            // Each field takes 1 tag byte plus 16 for Guid, 8 for each Int64 field or 20 for the
            // checksum. For example, a Guid and a ContentLength give 17 + 9 + 1 terminator = 27
            // bytes.
            byte[] buffer = new byte[2000];
            int j = 0;
            for (int i = 0; i < headerFields.m_HeaderFields.Length; i++)
            {
                RcwDbFileHeaderField hf = headerFields.m_HeaderFields[i].Item1;
                switch (hf)
                {
                    case RcwDbFileHeaderField.Guid: 
                        buffer[j++] = (byte)RcwDbFileHeaderField.Guid;
                        // The value must be a boxed Guid; any other type throws
                        // InvalidCastException at this cast.
                        Array.Copy(((Guid)headerFields.m_HeaderFields[i].Item2).ToByteArray(), 0, buffer, j, 16);
                        j += 16;
                        break;
                    case RcwDbFileHeaderField.Timestamp: 
                        buffer[j++] = (byte)RcwDbFileHeaderField.Timestamp;
                        // Only Ticks are stored, so the DateTimeKind is dropped; ReadFromStream
                        // marks the value as UTC.
                        PersistenceHelpers.WriteInt64ToBuffer(buffer, j, ((DateTime)headerFields.m_HeaderFields[i].Item2).Ticks);
                        j += 8;
                        break;
                    case RcwDbFileHeaderField.ContentLength: 
                        buffer[j++] = (byte)RcwDbFileHeaderField.ContentLength;
                        // The unboxing cast requires a boxed long; a boxed int throws
                        // InvalidCastException even though its value fits.
                        PersistenceHelpers.WriteInt64ToBuffer(buffer, j, (long)headerFields.m_HeaderFields[i].Item2);
                        j += 8;
                        break;
                    case RcwDbFileHeaderField.PreallocatedDiskSpace:
                        buffer[j++] = (byte)RcwDbFileHeaderField.PreallocatedDiskSpace;
                        PersistenceHelpers.WriteInt64ToBuffer(buffer, j, (long)headerFields.m_HeaderFields[i].Item2);
                        j += 8;
                        break;
                    case RcwDbFileHeaderField.PermanentFileContentLength:
                        buffer[j++] = (byte)RcwDbFileHeaderField.PermanentFileContentLength;
                        PersistenceHelpers.WriteInt64ToBuffer(buffer, j, (long)headerFields.m_HeaderFields[i].Item2);
                        j += 8;
                        break;
                    case RcwDbFileHeaderField.PermanentFilePreallocatedSpace:
                        buffer[j++] = (byte)RcwDbFileHeaderField.PermanentFilePreallocatedSpace;
                        PersistenceHelpers.WriteInt64ToBuffer(buffer, j, (long)headerFields.m_HeaderFields[i].Item2);
                        j += 8;
                        break;
                    case RcwDbFileHeaderField.ValuesTotal:
                        buffer[j++] = (byte)RcwDbFileHeaderField.ValuesTotal;
                        PersistenceHelpers.WriteInt64ToBuffer(buffer, j, (long)headerFields.m_HeaderFields[i].Item2);
                        j += 8;
                        break;
                    case RcwDbFileHeaderField.ValuesUncompressed:
                        buffer[j++] = (byte)RcwDbFileHeaderField.ValuesUncompressed;
                        PersistenceHelpers.WriteInt64ToBuffer(buffer, j, (long)headerFields.m_HeaderFields[i].Item2);
                        j += 8;
                        break;
                    case RcwDbFileHeaderField.Sha1Checksum: 
                        buffer[j++] = (byte)RcwDbFileHeaderField.Sha1Checksum;
                        byte[] hashDigest = (byte[])headerFields.m_HeaderFields[i].Item2;
                        // A missing or wrongly sized digest still takes 20 bytes. They stay zero
                        // because the buffer is freshly allocated, so the header has the same
                        // length as with a real digest.
                        if (hashDigest != null && hashDigest.Length == 20)
                        {
                            Array.Copy(hashDigest, 0, buffer, j, 20);
                        }
                        j += 20;
                        break;
                    default: 
                        // An unhandled tag throws before anything reaches the stream, since the
                        // buffer is written only after the loop.
                        throw new ArgumentException("headerFiedsAndValues");
                }
            }//end_for
            // 0xFF marks the end, so no tag value can be 0xFF without ending the header early on
            // reading.
            buffer[j++] = 0xFF; //end of the header fields
            stream.Write(buffer, 0, j);
        }

        public static HeaderFields ReadFromStream(Stream stream)
        {
            // Only the first 8 bytes are reused, for the tags and Int64 payloads. Guid and
            // checksum bytes go into their own arrays because the resulting objects keep them.
            byte[] buffer = new byte[2000];
            List<Tuple<RcwDbFileHeaderField, object>> hfv = new List<Tuple<RcwDbFileHeaderField, object>>();
            // Created first so the checksum offset can be stored on it during the loop; its field
            // array is filled only after the terminator.
            HeaderFields hf = new HeaderFields(null);
            while (true)
            {
                // Each Read must return the full requested count in one call. A short read,
                // including end of stream before 0xFF, is reported as an invalid format.
                PersistenceHelpers.ThrowInvalidFormatIfFalse(stream.Read(buffer, 0, 1) == 1);
                if (buffer[0] == 0xFF) //end of headerFields
                {
                    break;
                }
                RcwDbFileHeaderField hfst = (RcwDbFileHeaderField)buffer[0];
                switch (hfst)
                {
                    case RcwDbFileHeaderField.Guid:
                        byte[] guidBuf = new byte[16];
                        PersistenceHelpers.ThrowInvalidFormatIfFalse(stream.Read(guidBuf, 0, guidBuf.Length) == guidBuf.Length);
                        hfv.Add(new Tuple<RcwDbFileHeaderField, object>(RcwDbFileHeaderField.Guid,
                            new Guid(guidBuf)));
                        break;
                    case RcwDbFileHeaderField.Timestamp:
                        PersistenceHelpers.ThrowInvalidFormatIfFalse(stream.Read(buffer, 0, 8) == 8);
                        hfv.Add(new Tuple<RcwDbFileHeaderField, object>(RcwDbFileHeaderField.Timestamp,
                            new DateTime(PersistenceHelpers.ReadInt64FromBuffer(buffer, 0), DateTimeKind.Utc)));
                        break;
                    case RcwDbFileHeaderField.ContentLength:
                        PersistenceHelpers.ThrowInvalidFormatIfFalse(stream.Read(buffer, 0, 8) == 8);
                        hfv.Add(new Tuple<RcwDbFileHeaderField, object>(RcwDbFileHeaderField.ContentLength,
                            PersistenceHelpers.ReadInt64FromBuffer(buffer, 0)));
                        break;
                    case RcwDbFileHeaderField.PreallocatedDiskSpace:
                        PersistenceHelpers.ThrowInvalidFormatIfFalse(stream.Read(buffer, 0, 8) == 8);
                        hfv.Add(new Tuple<RcwDbFileHeaderField, object>(RcwDbFileHeaderField.PreallocatedDiskSpace,
                            PersistenceHelpers.ReadInt64FromBuffer(buffer, 0)));
                        break;
                    case RcwDbFileHeaderField.PermanentFileContentLength:
                        PersistenceHelpers.ThrowInvalidFormatIfFalse(stream.Read(buffer, 0, 8) == 8);
                        hfv.Add(new Tuple<RcwDbFileHeaderField, object>(RcwDbFileHeaderField.PermanentFileContentLength,
                            PersistenceHelpers.ReadInt64FromBuffer(buffer, 0)));
                        break;
                    case RcwDbFileHeaderField.PermanentFilePreallocatedSpace:
                        PersistenceHelpers.ThrowInvalidFormatIfFalse(stream.Read(buffer, 0, 8) == 8);
                        hfv.Add(new Tuple<RcwDbFileHeaderField, object>(RcwDbFileHeaderField.PermanentFilePreallocatedSpace,
                            PersistenceHelpers.ReadInt64FromBuffer(buffer, 0)));
                        break;
                    case RcwDbFileHeaderField.ValuesTotal:
                        PersistenceHelpers.ThrowInvalidFormatIfFalse(stream.Read(buffer, 0, 8) == 8);
                        hfv.Add(new Tuple<RcwDbFileHeaderField, object>(RcwDbFileHeaderField.ValuesTotal,
                            PersistenceHelpers.ReadInt64FromBuffer(buffer, 0)));
                        break;
                    case RcwDbFileHeaderField.ValuesUncompressed:
                        PersistenceHelpers.ThrowInvalidFormatIfFalse(stream.Read(buffer, 0, 8) == 8);
                        hfv.Add(new Tuple<RcwDbFileHeaderField, object>(RcwDbFileHeaderField.ValuesUncompressed,
                            PersistenceHelpers.ReadInt64FromBuffer(buffer, 0)));
                        break;
                    case RcwDbFileHeaderField.Sha1Checksum:
                        // Taken before the 20 bytes are read, so it points at the first checksum
                        // byte; the stream must support Position.
                        hf.m_ChecksumOffsetInTheReadStream = stream.Position;
                        byte[] sha1Hash = new byte[20];
                        PersistenceHelpers.ThrowInvalidFormatIfFalse(stream.Read(sha1Hash, 0, sha1Hash.Length) == 20);
                        hfv.Add(new Tuple<RcwDbFileHeaderField, object>(RcwDbFileHeaderField.Sha1Checksum,
                            sha1Hash));
                        break;
                    default:
                        // An unknown tag cannot be skipped because its payload size is unknown, so
                        // it is treated as an invalid format.
                        PersistenceHelpers.ThrowInvalidFormatIfFalse(false);
                        break;
                }//end_of_switch
            }//end_while
            hf.m_HeaderFields = hfv.ToArray();
            return hf;
        }


        /// <summary>
        /// Linear search by tag, and the stored object is cast to T. So T must be long for the
        /// Int64 fields, DateTime for Timestamp, Guid for Guid and byte[] for the checksum.
        /// </summary>
        public T GetValue<T>(RcwDbFileHeaderField headerField)
        {
            if (m_HeaderFields != null)
            {
                int i;
                for (i = 0; i < m_HeaderFields.Length; i++)
                {
                    if (m_HeaderFields[i].Item1 == headerField)
                    {
                        return (T)m_HeaderFields[i].Item2;
                    }
                }
                // A header with a field array but without the tag throws here, whereas a null
                // field array returns default(T), such as 0 for long.
                throw new ArgumentException("Missing headerField: " + headerField);
            }
            else return default(T);
        }
    }

}
