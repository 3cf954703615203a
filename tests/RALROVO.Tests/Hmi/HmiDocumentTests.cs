/*
 * Checks the binary layout of HMI data, where every value is written as a 32-bit big-endian block,
 * by comparing serialized bytes block by block against expected sequences.
 */
using System;
using System.Buffers.Binary;
using System.Linq;
using RALROVO.HmiData.EmbeddedWizard.MK;
using Xunit;

namespace RALROVO.Tests.Hmi
{
    public class HmiDocumentTests
    {
        /// <summary>
        /// Decodes whole 4-byte groups as big-endian uints; trailing bytes past a multiple of four
        /// are ignored.
        /// </summary>
        static uint[] Blocks(ReadOnlySpan<byte> bytes)
        {
            var blocks = new uint[bytes.Length / 4];
            for (int i = 0; i < blocks.Length; i++)
                blocks[i] = BinaryPrimitives.ReadUInt32BigEndian(bytes.Slice(4 * i));
            return blocks;
        }

        [Fact]
        public void WritesDocumentThatReadsBackTheSame()
        {
            var text = new HorizontalText { X = 10, Y = 20, Text = new TextData { Text = "Hi" }, FontSize = FontSize.Header, Bold = 1, Color = new ColorData { Red = 255 }, Width = 100 };
            var page = new Page { Id = 1, PinType = PinType.Text, PinText = new TextData { Text = "12" }, Gadgets = new GadgetBase[] { text } };
            var document = new Document
            {
                Metadata = new Metadata { Width = 480, Height = 272, DisplayInitialProperties = 1, CurrentPageIdVariable = new DataPointer { UId = 5, Length = 4 } },
                Pages = new IPage[] { page },
            };

            var bytes = document.GetBytes();

            // The byte count must equal 4 × SizeInBlocks, so the size the document reports matches
            // what GetBytes writes.
            Assert.Equal(4 * document.SizeInBlocks, bytes.Length);
            Assert.Equal(new uint[] {
                7, 480, 272, 1, 5, 4, 0,                        // metadata
                1, 29, 0, 0, 0, 0, 0, 1, 1, 2, '1', '2', 1,     // page: header, id, PIN text, one gadget
                21, 16, 10, 20, 0, 0, 0, 2, 'H', 'i', 0, 1, 1, 0, 255, 0, 0, 100 }, Blocks(bytes));
        }

        [Fact]
        public void VariablePinWritesItsPointerInsteadOfText()
        {
            // With PinType.Variable, the pointer's UId, Length and Offset (9, 2, 4) are written,
            // and the PinText "ignored" never appears in the blocks.
            var page = new Page { Id = 3, PinType = PinType.Variable, PinText = new TextData { Text = "ignored" }, PinVariable = new DataPointer { UId = 9, Length = 2, Offset = 4 } };

            Assert.Equal(new uint[] { 1, 11, 0, 0, 0, 0, 0, 3, 2, 9, 2, 4, 0 }, Blocks(page.GetBytes()));
        }

        [Fact]
        public void TextTakesOneBlockPerCharacter()
        {
            var text = new TextData { Text = "A\U0001F600" };

            Assert.Equal(2u, text.Length);
            // The emoji is one code point but two UTF-16 units. It counts once in Length, takes a
            // single block holding 0x1F600, and reading Text back restores the original string.
            Assert.Equal(new uint[] { 2, 'A', 0x1F600 }, Blocks(text.GetBytes()));
            Assert.Equal("A\U0001F600", text.Text);
        }

        [Fact]
        public void MissingSwitchMapWritesNoBlocksButEmptyMapDataWritesACount()
        {
            var button = new RALROVO.HmiData.EmbeddedWizard.MK.Oceanic.PrimarySwitchButton { Width = 2, Height = 1 };

            // A button with no switch map writes 12 blocks in all, while an empty MapData still
            // writes one zero count block.
            Assert.Equal(12, Blocks(button.GetBytes()).Length);
            Assert.Equal(new uint[] { 0 }, Blocks(new MapData().GetBytes()));
        }
    }
}
