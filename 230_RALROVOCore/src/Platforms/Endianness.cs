/*
 * Names the two byte orders, big-endian as 0 and little-endian as 1.
 */
namespace RALROVO.Core.Platforms
{
    public enum Endianness
    {
        BigEndian = 0,
        LittleEndian = 1
    }
}
