/*
 * Checks that the byte-order helpers write and read integers, zero-terminated strings and
 * variable-length integers in the order passed to each call. Each stream test writes through a
 * BinaryWriter over a MemoryStream, compares the raw bytes, then rewinds the same stream and reads
 * it back with a BinaryReader. The last test checks that the buffer-based FastBitConverter reads
 * report through their out flag whether the buffer was long enough.
 */
using System.IO;
using RALROVO.Core.Platforms;
using Xunit;

namespace RALROVO.Tests.Core
{
    public class BitConverterTests
    {
        [Fact]
        public void GenericBitConverter_writes_and_reads_in_the_given_byte_order()
        {
            var stream = new MemoryStream();
            var bw = new BinaryWriter(stream);
            // Expected bytes: big-endian 0x01020304 gives 1,2,3,4 and little-endian 0x0506 gives
            // 6,5. With true, "Hi" goes out as two-byte characters, high byte first, followed by a
            // two-byte zero terminator: 0,'H',0,'i',0,0.
            GenericBitConverter.WriteUInt32(Endianness.BigEndian, 0x01020304u, bw);
            GenericBitConverter.WriteUInt16(Endianness.LittleEndian, (ushort)0x0506, bw);
            GenericBitConverter.WriteTerminatedString(Endianness.BigEndian, "Hi", true, bw);
            // Flush pushes any buffered bytes into the stream before ToArray copies them.
            bw.Flush();
            Assert.Equal(new byte[] { 1, 2, 3, 4, 6, 5, 0, (byte)'H', 0, (byte)'i', 0, 0 }, stream.ToArray());

            stream.Position = 0;
            var br = new BinaryReader(stream);
            // The bytes 1,2,3,4 read under Intel give 0x04030201, so Intel reads low byte first.
            // Network reads the string back in the same order the BigEndian writer used.
            Assert.Equal(0x04030201u, GenericBitConverter.ReadUInt32(Endianness.Intel, br));
            Assert.Equal((ushort)0x0506, GenericBitConverter.ReadUInt16(Endianness.LittleEndian, br));
            Assert.Equal("Hi", GenericBitConverter.ReadTerminatedString(Endianness.Network, true, br));
        }

        [Fact]
        public void VarLength_integers_round_trip()
        {
            var stream = new MemoryStream();
            var bw = new BinaryWriter(stream);
            // 300 is 0x12C. The LSB form writes the low seven bits 0x2C with the continuation bit
            // set (0xAC), then the remaining 2. The MSB form writes the high group 2 with the
            // continuation bit (0x82), then 0x2C. The Endianness argument does not change these
            // bytes.
            GenericBitConverter.WriteVarLength32IntLSB(Endianness.LittleEndian, bw, 300);
            GenericBitConverter.WriteVarLength32IntMSB(Endianness.LittleEndian, bw, 300);
            Assert.Equal(new byte[] { 0xAC, 0x02, 0x82, 0x2C }, stream.ToArray());
            stream.Position = 0;
            var br = new BinaryReader(stream);
            Assert.Equal(300, GenericBitConverter.ReadVarLength32IntLSB(Endianness.LittleEndian, br));
            Assert.Equal(300, GenericBitConverter.ReadVarLength32IntMSB(Endianness.LittleEndian, br));
        }

        [Fact]
        public void FastBitConverter_HiLo_is_big_and_LoHi_little_endian()
        {
            var buffer = new byte[4];
            FastBitConverter.WriteHiLoUInt32(buffer, 0x01020304u);
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, buffer);
            // Reading the same 1,2,3,4 buffer low byte first gives 0x04030201, and the flag is
            // true because four bytes were available.
            Assert.Equal(0x04030201u, FastBitConverter.ReadLoHiUint32(buffer, out var ok));
            Assert.True(ok);
            // A one-byte buffer is too short for a 16-bit read, so the flag comes back false.
            FastBitConverter.ReadLoHiUInt16(new byte[1], out ok);
            Assert.False(ok);
        }
    }
}
