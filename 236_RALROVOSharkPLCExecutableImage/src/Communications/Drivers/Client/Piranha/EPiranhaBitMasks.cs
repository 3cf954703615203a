/*
 * Masks over the top three bits of a byte: 0x40 sets bit 6 alone, and the four CM values all set
 * bit 7, with bits 6 and 5 counting 00, 01, 10, 11.
 */
namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Piranha;

#pragma warning disable CA1069 // Enums values should not be duplicated

public enum EPiranhaBitMasks
{
    STX_MASK = 0x40,
    CMA_MASK = 0x80,
    CMB_MASK = 0xA0,
    CMC_MASK = 0xC0,
    CMD_MASK = 0xE0
}
