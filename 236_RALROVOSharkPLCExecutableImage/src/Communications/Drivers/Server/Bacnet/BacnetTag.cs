/*
 * BoolCtx is 0x8002: its low byte equals Uint's 2, and bit 15 keeps the two apart as enum values.
 */
namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Bacnet;

public enum BacnetTag
{
    Null = 0x00,
    BoolApl = 0x01,
    BoolCtx = 0x80_02,
    Uint = 0x02,
    Sint = 0x03,
    Real = 0x04,
    Double = 0x05,
    OctetString = 0x06,
    CharString = 0x07,
    BitString = 0x08,
    Enumerated = 0x09,
    Date = 0x0a,
    Time = 0x0b,
    ObjectId = 0x0c
}
