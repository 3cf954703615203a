/*
 * Single-bit values where several names share one value (0x01 three times, 0x40 twice), so turning
 * a value back into a name cannot show which one was meant; this is why the duplicate-value
 * warning is switched off.
 */
namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Piranha;

#pragma warning disable CA1069 // Enums values should not be duplicated

public enum EPiranhaBits
{
    PIRANHA_BIT_MCMB_INIT_AFTER_RESET = 0x01,
    PIRANHA_BIT_REQUEST_GROUP_REQUEST = 0x80,
    PIRANHA_BIT_REQUEST_SYNCHRO = 0x40,
    PIRANHA_BIT_CHANGE0_MASTER = 0x40,
    PIRANHA_BIT_ETX_SECURITY = 0x01,
    PIRANHA_BIT_CMA_EXPECT_CRC = 0x02,
    PIRANHA_BIT_CMA_SEND_CRC = 0x01
}
