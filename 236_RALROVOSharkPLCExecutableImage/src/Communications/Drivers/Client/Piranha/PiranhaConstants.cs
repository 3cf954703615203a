/*
 * Sizes, limits and addresses kept as enum members, which are read as plain integers through a
 * cast.
 */
namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Piranha;

#pragma warning disable CA1069 // Enums values should not be duplicated

public enum PiranhaConstants
{
    TimersCount = 4,
    MaxSlavesCount = 254,
    ReservedSlavesCount = 2,
    ConfigurableSetupLen = 256,
    MinSlaveAddress = 1,
    IOBlockSize = 32,
    NumReservedMemBlocks = 1,
    /// <summary>
    /// 2048 from 0x4000 ends at 0x47FF, below the output area at 0x6000, so the two areas do not
    /// overlap; each holds 64 blocks of IOBlockSize 32.
    /// </summary>
    InputMemSize = 2048,
    InputMemBase = 0x4000 + 0,
    OutputMemSize = 2048,
    OutputMemBase = 0x6000 + 0,
    OneByteTransferTime = 450,
    OneByteBaudRateStep = 90,
    TimedMessageSeparation = 400,
    MaxSlaveCmdBaudrate = 15
}
