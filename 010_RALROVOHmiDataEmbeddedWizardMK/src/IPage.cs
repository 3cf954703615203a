/*
 * Contract for a page: an id, its gadgets and their count, its size in blocks and its serialized
 * bytes.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.HmiData.EmbeddedWizard.MK;

public interface IPage
{
    uint Id { get; set; }
    uint ItemsCount { get; }
    IEnumerable<GadgetBase>? Gadgets { get; set; }
    int SizeInBlocks { get; }

    int GetSizeInBlocks();

    ReadOnlySpan<byte> GetBytes();
}
