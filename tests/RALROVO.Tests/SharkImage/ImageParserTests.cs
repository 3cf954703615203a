/*
 * Builds small little-endian binary images by hand and feeds them to the image parser, checking
 * the parsed variables, strings and arrays, path offsets, numeric conversions, float formatting
 * and the failure on an unknown section kind. Both MakeImage overloads begin with the same
 * 140-byte prefix: the magic word, the header length, a 120-byte header and the UTF-16 name table
 * that holds "Speed". Each section is then a descriptor word, whose bits choose the fields
 * present, followed by those fields as 32-bit words. Some of the tests never parse anything and
 * use the built-in sections that a new Image already resolves by UID.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.ImageParser.Utilities;
using Xunit;

namespace RALROVO.Tests.SharkImage
{
    /// <summary>
    /// The image parser (257) on a small little-endian image: a global header with its name table
    /// and one sint16 variable with an initial value.
    /// </summary>
    public class ImageParserTests
    {
        /// <summary>
        /// Each value is appended as the four bytes BitConverter gives, and on a little-endian host
        /// that matches the image's declared byte order.
        /// </summary>
        static void Put(List<byte> b, uint v) => b.AddRange(BitConverter.GetBytes(v));

        /// <summary>
        /// The section descriptor has the kind in bits 24-30, bit 31 for an explicit length, bit 1
        /// name offset, bit 4 type UID, bit 7 initial value.
        /// </summary>
        static byte[] MakeImage(uint variableKind)
        {
            // "Speed" and its terminator give 6 UTF-16 characters, so the name table is 12 bytes
            // long and "Speed" starts at offset 0.
            var names = Encoding.Unicode.GetBytes("Speed\0");
            var header = new byte[120];
            // The name table's length goes into header offset 36, and every other header byte
            // stays zero.
            BitConverter.GetBytes((uint)names.Length).CopyTo(header, 36);
            var b = new List<byte>();
            Put(b, 0x49494949);                       // "IIII": little-endian
            // Header plus names is 120 + 12 = 132; with the magic word and this word that adds up
            // to 140 bytes, the prefix the second overload takes.
            Put(b, (uint)(header.Length + names.Length));
            b.AddRange(header);
            b.AddRange(names);
            // Bit 31 says an explicit length word follows, and bits 1, 4 and 7 ask for the name
            // offset, the type UID and the initial value.
            Put(b, (variableKind << 24) | (1u << 31) | (1 << 1) | (1 << 4) | (1 << 7));
            // The explicit length covers the four words UID, name offset, type UID and value
            // length, 16 bytes, plus the 4 bytes of value data, 20 in all.
            Put(b, 20);
            Put(b, 100);                             // UID
            Put(b, 0);                               // name offset: "Speed"
            Put(b, 4);                               // type UID: sint16
            Put(b, 2);                               // initial value length
            // The value is 2 bytes long and padded to a full word; 0xFFD6 read little-endian as a
            // signed 16-bit number is -42.
            b.AddRange(new byte[] { 0xD6, 0xFF, 0, 0 }); // -42
            return b.ToArray();
        }

        [Fact]
        public void Parses_a_variable_and_prints_it_as_text_and_as_ST()
        {
            var image = Image.Parse(MakeImage(17), false);

            var speed = Assert.Single(image.Variables);
            Assert.Equal("Speed", speed.Name);
            Assert.Equal("sint16", speed.Type.Name);
            Assert.Equal((short)-42, speed.Initval.Data);
            Assert.Same(speed, image.GetSectionForUID(100));

            var text = new ImageToText().Convert(image, ImageToText.Kind.DOM);
            Assert.Contains("Speed", text);
            var st = new ImageToST().Convert(image);
            Assert.Contains("Speed", st);
            Assert.Contains("-42", st);
        }

        /// <summary>
        /// The header and names of MakeImage followed by the given sections: a descriptor with its
        /// kind and field bits, then the section's words.
        /// </summary>
        static byte[] MakeImage(params (uint Descriptor, uint[] Words)[] sections)
        {
            // The first 140 bytes of the single-variable image are its magic word, header length,
            // header and names, so the Speed variable section is left out and only the given
            // sections follow.
            var b = new List<byte>(MakeImage(17).Take(140));
            foreach (var (descriptor, words) in sections)
            {
                // Bit 31 is always set here, and the length written is the number of words times
                // four, so {100, 0, 4, 1} gets a length of 16.
                Put(b, descriptor | (1u << 31));
                Put(b, (uint)(words.Length * 4));
                foreach (var w in words) Put(b, w);
            }
            return b.ToArray();
        }

        [Fact]
        public void A_non_retain_global_variable_is_printed_as_ST()
        {
            // a variable (17) with name, type UID and flags (bit 5): flags 1 = NonRetain
            var image = Image.Parse(MakeImage(((17u << 24) | (1 << 1) | (1 << 4) | (1 << 5), new uint[] { 100, 0, 4, 1 })), false);

            Assert.Equal(Flags.NonRetain, Assert.Single(image.Variables).Flags);
            Assert.Contains("Speed", new ImageToST().Convert(image));
        }

        [Fact]
        public void A_string_of_one_byte_characters_encodes_as_it_decodes()
        {
            // a string (3) with memsize (bit 3), type UID (bit 4) and count (bit 6): six uint8 characters
            var image = Image.Parse(MakeImage(((3u << 24) | (1 << 3) | (1 << 4) | (1 << 6), new uint[] { 200, 6, 1, 6 })), false);
            // The words 200, 6, 1 and 6 are the UID, the memory size, the element type UID and the
            // count, so the section's UID is 200.
            var stringSection = (StringSection)image.GetSectionForUID(200);

            var buffer = new byte[6];
            // The 6-byte buffer holds six one-byte characters; encoding "abc" and decoding it
            // again has to give back the same string.
            stringSection.EncodeData(RALROVO.Core.Platforms.Endianness.LittleEndian, buffer, Value.Create(null, stringSection, (object)"abc", 0));
            stringSection.DecodeData(RALROVO.Core.Platforms.Endianness.LittleEndian, buffer, 0, out var back);

            Assert.Equal("abc", back.Data);
        }

        [Fact]
        public void A_path_indexing_past_the_array_dimensions_is_not_found()
        {
            // an array (7) with memsize (bit 3), type UID (bit 4), low index (bit 5) and count (bit 6): sint16[0..1]
            var image = Image.Parse(MakeImage(((7u << 24) | (1 << 3) | (1 << 4) | (1 << 5) | (1 << 6), new uint[] { 300, 4, 4, 0, 2 })), false);
            // The words are UID 300, memory size 4, element type UID 4 (sint16), low index 0 and
            // count 2, an array of two 2-byte elements.
            var arr = (DataTypeSection)image.GetSectionForUID(300);

            // Index 1 with low index 0 and 2-byte elements gives offset (1 - 0) * 2 = 2.
            Assert.True(Image.TryCalculateOffsetByPath("[1]".AsSpan(), arr, out var offset, out _, out _));
            Assert.Equal(2u, offset);
            // Two indices on a one-dimensional array cannot resolve.
            Assert.False(Image.TryCalculateOffsetByPath("[1,0]".AsSpan(), arr, out _, out _, out _));
            // UID 4 is the primitive sint16, which has neither a member a nor an index, so this
            // path is not found either.
            Assert.False(Image.TryCalculateOffsetByPath(RALROVO.SharkPLC.Compiler.Utilities.IdentifierHelpers.Parse("a[1]"), (DataTypeSection)image.GetSectionForUID(4), out _, out _, out _));
        }

        [Fact]
        public void A_path_holding_a_compound_resolves_the_compound_parts()
        {
            var image = Image.Parse(MakeImage(((7u << 24) | (1 << 3) | (1 << 4) | (1 << 5) | (1 << 6), new uint[] { 300, 4, 4, 0, 2 })), false);
            var nested = RALROVO.SharkPLC.Compiler.Utilities.CanonicalCompoundIdentifier.Create(
                new object[] { RALROVO.SharkPLC.Compiler.Utilities.IdentifierHelpers.Parse("[1]", true) });

            Assert.True(Image.TryCalculateOffsetByPath(nested, (DataTypeSection)image.GetSectionForUID(300), out var offset, out _, out _));
            Assert.Equal(2u, offset);
        }

        [Fact]
        public void Numeric_try_conversions_report_unrepresentable_values_as_false()
        {
            // A fresh Image that has parsed nothing already resolves UID 3 and UID 10, and these
            // casts rely on those sections being numeric.
            var uint16 = (RALROVO.SharkPLC.ImageParser.TypeModel.INumericType)new Image().GetSectionForUID(3);
            var float64 = (RALROVO.SharkPLC.ImageParser.TypeModel.INumericType)new Image().GetSectionForUID(10);

            // The fraction does not make the conversion fail: 65535.5 converts and gives 65535,
            // while 65536 and -1 are outside the 16-bit unsigned range.
            Assert.True(uint16.TryFromDecimal(65535.5m, out var max));
            Assert.Equal((ushort)65535, max);
            Assert.False(uint16.TryFromDecimal(65536m, out _));
            Assert.False(uint16.TryFromDecimal(-1m, out _));
            // NaN has no decimal value, and 1e300 is far above decimal's maximum of about 7.9e28,
            // so both are reported as false.
            Assert.False(float64.TryToDecimal(double.NaN, out _));
            Assert.False(float64.TryToDecimal(1e300, out _));
        }

        [Fact]
        public void A_float_formats_into_a_buffer_as_it_formats_alone()
        {
            var float64 = (DataTypeSection)new Image().GetSectionForUID(10);
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            // The de-DE culture writes a comma as its decimal separator, so expecting "1.5" shows
            // that the formatting does not follow the current culture; the finally block restores
            // the culture.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                var buffer = new StringBuilder();
                float64.FormatDataToBuffer(buffer, Value.Create<double>(null, float64, 1.5, 0));
                Assert.Equal("1.5", buffer.ToString());
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void A_section_of_unknown_kind_fails_the_parse()
        {
            // Kind 0x70 lands in the descriptor's top bits through MakeImage's shift by 24, and
            // the parser's own exception arrives as the inner exception of the
            // ApplicationException.
            var e = Assert.Throws<ApplicationException>(() => Image.Parse(MakeImage(0x70), false));
            Assert.Contains("uknown declaration", e.InnerException.Message);
        }
    }
}
