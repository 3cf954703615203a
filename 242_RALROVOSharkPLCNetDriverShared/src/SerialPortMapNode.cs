/*
 * Holds one serial port map entry: a name format, a low and high port number, and a signed offset.
 */
namespace RALROVO.SharkPLC.NetDriver.Shared
{
    public struct SerialPortMapNode
    {
        public string NameFormat { get; set; }
        public ushort RangeLow { get; set; }
        public ushort RangeHigh { get; set; }
        public short Offset { get; set; }
    }
}
