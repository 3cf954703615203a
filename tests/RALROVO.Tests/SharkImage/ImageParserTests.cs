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
        static void Put(List<byte> b, uint v) => b.AddRange(BitConverter.GetBytes(v));

        /// <summary>
        /// The section descriptor has the kind in bits 24-30, bit 31 for an explicit length, bit 1
        /// name offset, bit 4 type UID, bit 7 initial value.
        /// </summary>
        static byte[] MakeImage(uint variableKind)
        {
            var names = Encoding.Unicode.GetBytes("Speed\0");
            var header = new byte[120];
            BitConverter.GetBytes((uint)names.Length).CopyTo(header, 36);
            var b = new List<byte>();
            Put(b, 0x49494949);                       // "IIII": little-endian
            Put(b, (uint)(header.Length + names.Length));
            b.AddRange(header);
            b.AddRange(names);
            Put(b, (variableKind << 24) | (1u << 31) | (1 << 1) | (1 << 4) | (1 << 7));
            Put(b, 20);
            Put(b, 100);                             // UID
            Put(b, 0);                               // name offset: "Speed"
            Put(b, 4);                               // type UID: sint16
            Put(b, 2);                               // initial value length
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

        [Fact]
        public void A_section_of_unknown_kind_fails_the_parse()
        {
            var e = Assert.Throws<ApplicationException>(() => Image.Parse(MakeImage(0x70), false));
            Assert.Contains("uknown declaration", e.InnerException.Message);
        }
    }
}
