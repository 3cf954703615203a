/*
 * Serializes a page: the base gadget blocks, the page Id, the pin type with any pin data, a gadget
 * count, then each gadget's bytes in enumeration order. Gadgets are held as GadgetBase, so each
 * size comes from the virtual GetSizeInBlocks and each payload from the overridden GetBytes.
 * Gadgets is enumerated for the count, the size and the write, so it has to yield the same items
 * each time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BitConverter = RALROVO.Core.Platforms.FastBitConverter;

namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    public class Page : GadgetBase, IPage
    {
        public uint Id { get; set; }
        public PinType PinType { get; set; }
        public TextData PinText { get; set; }
        public DataPointer PinVariable { get; set; }
        public IEnumerable<GadgetBase> Gadgets { get; set; }
        public uint ItemsCount => (uint)(Gadgets?.Count() ?? 0);
        /// <summary>
        /// The pin part is one block for the type, plus PinText or PinVariable only when PinType
        /// selects it. The pin field that is not selected is ignored and may be null.
        /// </summary>
        public int SizeInBlocks =>
            base.SizeInBlocks +
            1 +
            GetPasswordTypeAndValueSizeInBlocks()+
            1 +
            (Gadgets?.Sum(gadget => gadget.GetSizeInBlocks()) ?? 0);

        public Page() : base(1) { }

        public override int GetSizeInBlocks() => SizeInBlocks;

        public override ReadOnlySpan<byte> GetBytes()
        {
            var bytes = new byte[4 * SizeInBlocks];
            var byteSpan = bytes.AsSpan();

            var index = 0;
            base.GetBytes().CopyTo(byteSpan);  
            index += base.SizeInBlocks;
            BitConverter.WriteHiLoUInt32(byteSpan.Slice(4 * index), Id);
            index++;
            BitConverter.WriteHiLoUInt32(byteSpan.Slice(4 * index), (uint)PinType);
            index++;
            // Only the selected pin payload is written, matching
            // GetPasswordTypeAndValueSizeInBlocks. None, or any value with no case, writes no
            // payload and keeps the size at one block.
            switch(PinType)
            {
                //No data in case of PinType.None
                case PinType.Text:
                    PinText.GetBytes().CopyTo(byteSpan.Slice(4 * index));
                    index += PinText.SizeInBlocks; ;
                    break;
                case PinType.Variable:
                    PinVariable.GetBytes().CopyTo(byteSpan.Slice(4 * index));
                    index += PinVariable.SizeInBlocks;
                    break;
            }
            BitConverter.WriteHiLoUInt32(byteSpan.Slice(4 * index), ItemsCount);
            index++;
            if (Gadgets != null)
            {
                foreach (var gadget in Gadgets)
                {
                    gadget.GetBytes().CopyTo(byteSpan.Slice(4 * index));
                    // The offset advances by the gadget's own virtual size, so the next gadget
                    // starts right after it.
                    index += gadget.GetSizeInBlocks();
                }
            }
            return byteSpan;
        }

        private int GetPasswordTypeAndValueSizeInBlocks()
        {
            switch (PinType)
            {
                case PinType.None:
                    return 1;
                case PinType.Text:
                    return 1 + PinText.SizeInBlocks;
                case PinType.Variable:
                    return 1 + PinVariable.SizeInBlocks;
            }
            return 1;
        }
    }
}
