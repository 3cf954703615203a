/*
 * Encodes and decodes the fixed 16-byte packet header: Id at bytes 0–1, Command at 2–3, DataLength
 * at 4–5, checksum at 6, series at 7, flags at 8 and transfer progress as a float at 12–15; bytes
 * 9–11 are neither written nor read. The factory methods fill a header and write it into a buffer
 * that already holds the body, because the checksum spans header and body. ParseFromBuffer reads
 * the same layout back, and CheckCrc then tests a received packet against the parsed checksum.
 */
using System;

using RALROVO.JalmeDor.RT2Com.Shared;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.RcLink
{
    public struct RcLinkPacketHeader
    {
        public const int HeaderLength = 0x10;

        public UInt16 Id { get; set; }
        public RcCommands Command { get; set; }
        public UInt16 DataLength { get; set; }
        public byte CheckSum { get; set; }
        public HeaderFlags Flags { get; set; }
        public byte Series { get; set; }
        public float TransferProgress { get; set; }

        /// <summary>
        /// requestLength is the whole packet length, so 20 gives DataLength 4. The packet is marked
        /// as the last of series 0 with progress 1.0.
        /// </summary>
        static public RcLinkPacketHeader CreateHeaderForSingleRequest(byte[] buffer, UInt16 connectionId, RcCommands rcCommand, UInt16 requestLength)
        {
            RcLinkPacketHeader header = new RcLinkPacketHeader();
            header.Id = connectionId;
            header.Command = rcCommand;
            header.DataLength = (ushort)(requestLength - HeaderLength);            
            header.Series = 0;
            header.Flags = HeaderFlags.Last;
            header.TransferProgress = 1.0f;
            header.CreatePacketHeader(buffer, true);
            return header;
        }

        /// <summary>
        /// Header-only ACK for one block of a multi-block transfer, carrying the series, progress
        /// and flags passed in.
        /// </summary>
        static public RcLinkPacketHeader CreateHeaderForBlockACK(byte[] buffer, UInt16 connectionId, byte series, float progress, HeaderFlags flags)
        {
            RcLinkPacketHeader header = new RcLinkPacketHeader();
            header.Id = connectionId;
            header.Command = RcCommands.RCCM_ACK;
            header.DataLength = 0;            
            header.Series = series;
            header.Flags = flags;
            header.TransferProgress = progress;
            header.CreatePacketHeader(buffer, true);
            return header;
        }

        static public RcLinkPacketHeader ParseFromBuffer(byte[] buffer)
        {
            RcLinkPacketHeader header = new RcLinkPacketHeader();
            header.Id = ParsingHelpers.GetUInt16FromBuffer(buffer, 0, false);
            header.Command = (RcCommands)ParsingHelpers.GetUInt16FromBuffer(buffer, 2, false);
            header.DataLength = ParsingHelpers.GetUInt16FromBuffer(buffer, 4, false);
            header.CheckSum = buffer[6];
            header.Series = buffer[7];
            header.Flags = (HeaderFlags)(buffer[8]);
            header.TransferProgress = ParsingHelpers.GetFloatFromBuffer(buffer, 12, false);
            return header;
        }

        /// <summary>
        /// Byte 6 is written only when calculateCrc is true, and otherwise keeps its previous
        /// content. The CRC runs over DataLength + 16 bytes from the buffer start, so the body must
        /// be in place first.
        /// </summary>
        public void CreatePacketHeader(byte[] buffer, bool calculateCrc)
        {
            ParsingHelpers.PlaceUInt16ToBuffer(buffer, 0, false, Id);
            ParsingHelpers.PlaceUInt16ToBuffer(buffer, 2, false, (UInt16)Command);
            ParsingHelpers.PlaceUInt16ToBuffer(buffer, 4, false, DataLength);
            buffer[7] = Series;
            buffer[8] = (byte)Flags;
            ParsingHelpers.PlaceFloatToBuffer(buffer, 12, false, TransferProgress);
            if (calculateCrc)
            {
                CheckSum = RcLinkHelpers.CalculateCrc(buffer, 0, DataLength + HeaderLength);
                buffer[6] = CheckSum;
            }
        }

        /// <summary>
        /// Meaningful only after the body has been read in after the header; compares the result
        /// with the checksum parsed from byte 6.
        /// </summary>
        public bool CheckCrc(byte[] buffer)
        {            
            if (RcLinkHelpers.CalculateCrc(buffer, 0, DataLength + HeaderLength) == CheckSum)            
                return true;            
            return false;            
        } 

    }
}
