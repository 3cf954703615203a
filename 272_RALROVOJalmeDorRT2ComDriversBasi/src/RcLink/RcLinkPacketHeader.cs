/*
 * Represents the 16-byte RC link packet header and converts it to and from a byte buffer: Id at
 * bytes 0-1, command at 2-3, data length at 4-5, checksum at 6, series at 7, flags at 8 and
 * transfer progress as a float at 12-15. The factory methods fill a header for a single-packet
 * request or a block ACK and write it straight into the caller's buffer, computing the checksum
 * over the header and the body already in place. On receive, the header is parsed first, the body
 * is read into the same buffer, and then CheckCrc compares the checksum.
 */
using System;
using RALROVO.JalmeDor.RT2Com.Shared;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.RcLink
{
    public struct RcLinkPacketHeader
    {
        public const int HeaderLength = 16;

        public UInt16 Id { get; set; } // ID of connection
        public RcCommands Command { get; set; } // Type of message

        public ushort DataLength { get; set; }
        public Byte CheckSum { get; set; }

        public HeaderFlags Flags { get; set; }
        public byte Series { get; set; } // Serial number
        public float TransferProgress { get; set; }

        public static RcLinkPacketHeader CreateHeaderForSingleRequest(byte[] buffer, UInt16 connectionId, RcCommands rcCommand, ushort requestLength)
        {
            RcLinkPacketHeader rcLinkPacketHeader = new RcLinkPacketHeader();

            rcLinkPacketHeader.Id = connectionId;
            rcLinkPacketHeader.Command = rcCommand;
            // requestLength is the full packet size; for example, a request ending at position 30
            // gets DataLength 14.
            rcLinkPacketHeader.DataLength = (ushort)(requestLength - RcLinkPacketHeader.HeaderLength);
            rcLinkPacketHeader.Series = 0;
            // Single requests are one-block transfers: series 0, the Last flag and progress 1.0.
            rcLinkPacketHeader.Flags = HeaderFlags.Last;
            rcLinkPacketHeader.TransferProgress = 1.0f;
            rcLinkPacketHeader.CreatePacketHeader(buffer, true);

            return rcLinkPacketHeader;
        }

        public static RcLinkPacketHeader CreateHeaderForBlockACK(byte[] buffer, UInt16 connectionId, byte series, float progress, HeaderFlags flags)
        {
            RcLinkPacketHeader rcLinkPacketHeader = new RcLinkPacketHeader();
            rcLinkPacketHeader.Id = connectionId;
            rcLinkPacketHeader.Command = RcCommands.RCCM_ACK;
            // Header-only packet echoing the acknowledged block's series, flags and progress.
            rcLinkPacketHeader.DataLength = 0;
            rcLinkPacketHeader.Series = series;
            rcLinkPacketHeader.Flags = flags;
            rcLinkPacketHeader.TransferProgress = progress;
            rcLinkPacketHeader.CreatePacketHeader(buffer, true);

            return rcLinkPacketHeader;
        }

        public static RcLinkPacketHeader ParseFromBuffer(byte[] buffer)
        {
            RcLinkPacketHeader rcLinkPacketHeader = new RcLinkPacketHeader();

            rcLinkPacketHeader.Id = ParsingHelpers.GetUInt16FromBuffer(buffer, 0);
            rcLinkPacketHeader.Command = (RcCommands)ParsingHelpers.GetUInt16FromBuffer(buffer, 2);
            rcLinkPacketHeader.DataLength = ParsingHelpers.GetUInt16FromBuffer(buffer, 4);
            rcLinkPacketHeader.CheckSum = buffer[6];
            rcLinkPacketHeader.Series = buffer[7];
            rcLinkPacketHeader.Flags = (HeaderFlags)buffer[8];
            // Bytes 9-11 are neither read here nor written by CreatePacketHeader.
            rcLinkPacketHeader.TransferProgress = ParsingHelpers.GetFloatFromBuffer(buffer, 12);

            return rcLinkPacketHeader;
        }

        public void CreatePacketHeader(byte[] buffer, bool calculateCrc)
        {
            ParsingHelpers.PlaceUInt16ToBuffer(buffer, 0, false, Id);
            ParsingHelpers.PlaceUInt16ToBuffer(buffer, 2, false, (ushort)Command);
            ParsingHelpers.PlaceUInt16ToBuffer(buffer, 4, false, DataLength);
            buffer[7] = Series;
            buffer[8] = (byte)Flags;
            ParsingHelpers.PlaceFloatToBuffer(buffer, 12, false, TransferProgress);

            if (calculateCrc)
            {
                // The checksum spans DataLength + 16 bytes from offset 0, so the body must be
                // written before the header is created.
                CheckSum = RcLinkHelpers.CalculateCrc(buffer, 0, DataLength + HeaderLength);
                buffer[6] = CheckSum;
            }
        }
        public bool CheckCrc(byte[] buffer)
        {
            if (RcLinkHelpers.CalculateCrc(buffer, 0, DataLength + HeaderLength) == CheckSum)
            {
                return true;
            }
            return false;
        }
    }
}
