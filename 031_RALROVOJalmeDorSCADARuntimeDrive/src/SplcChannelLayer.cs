using System;

using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using  RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;

using RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet
{
    public class SplcChannelLayer : IBacnetPhysicalLayer
    {
        private byte[] m_Packet = new byte[2048];
        private byte[] m_PacketWrite = new byte[2048];

        private int m_TimeOut = 200;

        private IClientDataUpdateChannel m_client_channel;
        public IClientDataUpdateChannel ClientChannel
        {
            set
            {
                m_client_channel = value;
            }
            get
            {
                return m_client_channel;
            }
        }


        public int TimeOut
        {
            set
            {
                m_TimeOut = value;
            }
            get
            {
                return m_TimeOut;
            }
        }




        /* -------------------------------------------------------------- */
        /* create a virtual link control packet                           */
        /* -------------------------------------------------------------- */
        private int BuildVlc(byte[] packet, int offset, int totalLength, BacnetVlc destination)
        {
            // Header is type byte, function byte, then the total length high byte first.
            packet[offset] = 0x81;
            packet[offset + 1] = (byte)destination;
            packet[offset + 2] = (byte)(totalLength >> 8);
            packet[offset + 3] = (byte)(totalLength & 0x00ff);

            return 4;
        }

        #region Serial comunication

        public void ClearInput()
        {
            m_client_channel.ClearInput();
        }

        public IBacnetPhysicalAddress OriginatorAddress
        {
            get
            {
                return null;
            }
        }

        public int SendTo(byte[] packet, int offset, int length, BacnetNetworkAddress address)
        {
            int lSentBytes = 0;

            try
            {
                // Remote destinations are marked as forwarded; every other address type goes out
                // as a plain BVLC NPDU.
                BacnetVlc link_service = address.AddressType == BacnetNetAddressType.Remote ? BacnetVlc.Forwarded : BacnetVlc.BvlcNpdu;
                // The header is written at index 0 and the frame is sent from index 0,
                // and the length field counts the 4 header bytes: a 20-byte payload gives 24,
                // stored as 0x00 0x18.
                int vlc_length = BuildVlc(m_PacketWrite, 0, length + 4, link_service);


                for (int i = 0; i < length; i++)
                {
                    // Payload bytes are copied straight after the header, at index vlc_length, and
                    // they are read starting from the offset argument.
                    m_PacketWrite[i + vlc_length] = packet[offset + i];
                }

                // The reported count excludes the 4 header bytes actually written.
                m_client_channel.Write(m_PacketWrite, 0, vlc_length + length);

                return length;
            }
            catch
            {

            }
            return lSentBytes;
        }

        public int ReceiveFrom(byte[] packet, int offset, int maxLength)
        {
          
            int lSentBytes = 0;

            try
            {
                lSentBytes = m_client_channel.Read(m_Packet, 0, maxLength);

                // Only frames whose first byte is 0x81 lose the 4-byte link header; any other
                // frame is returned as read.
                if (m_Packet[0] == 0x81) // is IP 
                {
                    for (int i = 0; i < lSentBytes - 4; i++)
                    {
                        packet[offset + i] = m_Packet[i + 4];
                    }

                    // Subtracting the header length keeps the returned count equal to the payload
                    // copied out.
                    lSentBytes -= 4;
                }
                else if (lSentBytes > 0)
                {
                    Array.Copy(m_Packet, 0, packet, offset, lSentBytes);
                }

                return lSentBytes;
            }
            catch (Exception)
            {

            }

            return 0;
        }

        public bool Poll(TimeSpan timeOut)
        {
            return m_client_channel.WaitForData(timeOut);
        }
        #endregion
    }
}
