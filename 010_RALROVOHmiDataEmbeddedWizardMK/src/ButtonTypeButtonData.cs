/*
 * Encodes a button's content as a ButtonType block followed by exactly one payload chosen by that
 * type: an image path, a text, or an icon id. SizeInBlocks and GetBytes make the same three-way
 * choice, so a change to a case in one needs the same change in the other.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RALROVO.Core.Platforms;

namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    public struct ButtonTypeButtonData
    {
        public ButtonType ButtonType { get; set; }

        public uint IconId { get; set; }

        public TextData ImagePath { get; set; }

        public TextData Text { get; set; }

        /// <summary>
        /// Any type other than Image or Text, including an undefined enum value, falls back to two
        /// blocks: the type and IconId.
        /// </summary>
        public int SizeInBlocks =>
            ButtonType switch
            {
                ButtonType.Image => 1 + ImagePath.SizeInBlocks,
                ButtonType.Text => 1 + Text.SizeInBlocks,
                _ => 2,
            };

        public ReadOnlySpan<byte> GetBytes()
        {
            var relOffset = 0;
            Span<byte> result = new byte[4 * SizeInBlocks];

            FastBitConverter.WriteHiLoUInt32(result, (uint)ButtonType);
            relOffset++;

            // Only the payload matching ButtonType is written. The other properties are ignored
            // even when they are set.
            if (ButtonType == ButtonType.Image)
            {
                ImagePath.GetBytes().CopyTo(result.Slice(4 * relOffset));
                relOffset += ImagePath.SizeInBlocks;
            }
            else if (ButtonType == ButtonType.Text)
            {
                Text.GetBytes().CopyTo(result.Slice(4 * relOffset));
                relOffset += Text.SizeInBlocks;
            }
            else
            {
                FastBitConverter.WriteHiLoUInt32(result.Slice(4 * relOffset), IconId);
                relOffset++;
            }
            return result;
        }
    }
}
