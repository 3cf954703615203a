/*
 * Holds a text value either as a .NET string or as raw UTF-8 bytes, and converts to the other form
 * only when asked. Values built from a string keep the string. Values built from bytes, or filled
 * by ReadContent, keep the bytes and decode them on each StringValue read. WriteContent and
 * ReadContent share one wire form: a single length byte followed by that many UTF-8 bytes, so a
 * value longer than 255 bytes loses its tail on a round trip.
 */
using RALROVO.Core.JPath.Utility;
using System;
using System.Diagnostics;
using System.Text;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.MessageProcessors
{
    [DebuggerDisplay("{StringValue}")]
    public struct ShortString
    {
        /// <summary>
        /// Used only while m_StringValue is null; ReadContent sets it and clears the string.
        /// </summary>
        ReadOnlyMemory<byte> m_Utf8Value;
        string m_StringValue;

        public string StringValue
        {
            get { return m_StringValue ?? UTF8Helpers.GetUTF8String(m_Utf8Value.Span); }
        }

        /// <summary>
        /// Returns true if the ShortString is empty (ByteLength == 0), false otherwise.
        /// </summary>
        public bool IsEmpty   { get { return (String.IsNullOrEmpty(m_StringValue) && m_Utf8Value.IsEmpty); } }
        
        /// <summary>
        /// Returns the real length of the ShortString. This value can be larger than the value representable on a byte.
        /// </summary>
        public int ByteLength {
            // Counts the full UTF-8 length, not the 255-byte cap of WriteContent: for "héllo" it
            // returns 6, since é takes two bytes.
            get
            {
                if (m_StringValue!=null)
                {
                    return Encoding.UTF8.GetByteCount(m_StringValue);
                }

                return m_Utf8Value.Length;
            }
        }

        public ShortString(string value)
        {
            m_Utf8Value = default;
            m_StringValue = value;
        }

        public ShortString(ReadOnlyMemory<byte> utf8Value)
        {
            m_Utf8Value = utf8Value;
            m_StringValue = null;
        }

        public void WriteContent(Endianness kind, System.IO.BinaryWriter bw)
        {
            ReadOnlyMemory<byte> utf8Bytes;
            if (m_StringValue != null)
            {
                utf8Bytes = Encoding.UTF8.GetBytes(m_StringValue);
            }
            else
            {
                utf8Bytes = m_Utf8Value;
            }
            // The length prefix is capped at 255 so it fits in one byte; a 300-byte value writes
            // 255 and then only its first 255 bytes.
            byte len = (byte)Math.Min(255, utf8Bytes.Length);
            GenericBitConverter.WriteUInt8(kind, len, bw);
            if (len > 0)
            {
                GenericBitConverter.WriteBytes(utf8Bytes.Slice(0, len), bw);
            }
        }

        public void ReadContent(Endianness kind, System.IO.BinaryReader br)
        {
            byte len = GenericBitConverter.ReadUInt8(kind, br);
            if (len > 0)
            {
                m_Utf8Value = GenericBitConverter.ReadBytes(br, len);
            }
            else
            {
                // A zero length leaves the value empty, so IsEmpty becomes true after reading.
                m_Utf8Value = null;
            }
            m_StringValue = null;
        }

        public ReadOnlySpan<byte> GetUTF8Span()
        {
            if (m_StringValue is string stringValue)
            {
                return UTF8Helpers.GetUTF8Bytes(stringValue.AsSpan());
            }
            else
            { 
                return m_Utf8Value.Span;
            }
        }

        public ReadOnlyMemory<byte> GetUTF8Memory()
        {
            if (m_StringValue is string stringValue)
            {
                return Encoding.UTF8.GetBytes(stringValue);
            }
            else
            {
                return m_Utf8Value;
            }
        }
    }
}
