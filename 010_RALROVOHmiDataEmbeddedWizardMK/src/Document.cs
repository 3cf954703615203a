/*
 * Serializes a whole document into one buffer: the optional metadata first, then each page in
 * enumeration order. The buffer is sized from the summed block counts. Pages is enumerated once
 * for the size and again for writing, so it must yield the same pages both times.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALROVO.Core.Platforms;

namespace RALROVO.HmiData.EmbeddedWizard.MK
{
    public class Document
    {
        public Metadata Metadata { get; set; }
        public IEnumerable<IPage> Pages { get; set; }

        public int SizeInBlocks
        {
            get
            {
                // A null Metadata or Pages contributes zero blocks; with both null the result is
                // an empty span.
                var metadataSize = Metadata != null ? Metadata.SizeInBlocks : 0;
                var pagesSizes = Pages != null ? Pages.Sum(page => page.GetSizeInBlocks()) : 0;
                return metadataSize + pagesSizes;
            }
        }

        public Document() { }

        public ReadOnlySpan<byte> GetBytes()
        {
            Span<byte> result = new byte[4 * SizeInBlocks];
            // Unlike the gadget writers, relOffset here counts bytes, so each advance multiplies a
            // block count by 4.
            int relOffset = 0;
            if(Metadata != null)
            {
                Metadata.GetBytes().CopyTo(result.Slice(relOffset));
                relOffset += 4 * Metadata.SizeInBlocks;
            }
            if(Pages != null)
            {
                foreach (var page in Pages)
                {
                    page.GetBytes().CopyTo(result.Slice(relOffset));
                    relOffset += 4 * page.SizeInBlocks;
                }
            }
            return result;
        }
    }
}
