/*
 * Extends the TCP channel with a tunnel handshake: once the base connection is up, it sends the
 * stored channel id and credentials as a use-channel-id signaling frame and waits for the server's
 * reply before returning. The tunnel parameters are persisted with the channel's state, after the
 * base class's data.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.JalmeDor.RT2Com.Channels.BasicTransport;
using System;
using System.IO;
using System.Threading.Tasks;

namespace RALROVO.JalmeDor.RT2Com.Channels.DataSpy
{
    [SerializationGuidAttribute("E5D414DA-2D29-425B-9896-C29791063DF4")]
    public class DataSpyCommunicationChannel : TcpCommunicationChannel
    {
        /// <summary>
        /// Stays at its default, with null strings, after the parameterless constructor until
        /// ReadFrom fills it; null strings are sent as empty values.
        /// </summary>
        private TunnelParameters m_TunnelParams;

        public TunnelParameters TunnelParameters
        {
            get { return m_TunnelParams; }
        }

        public DataSpyCommunicationChannel() : base() { }

        public DataSpyCommunicationChannel(TcpConnectionParams[] connParamSet, TunnelParameters tunnelParams)
            :
            base(connParamSet)
        {
            m_TunnelParams = tunnelParams;
        }

        protected override async Task OnConnectionEstablished(Stream stream)
        {
            /*
             * The initial handshake is done as a simple overlay protocol directly on the connection stream.
             */
            await base.OnConnectionEstablished(stream);

            var buffer = new byte[1024];
            // The header takes bytes 0–3 and the JSON body starts at byte 4, so the whole request
            // must fit in 1024 bytes.
            var length = TunnelSupport.CreateUseChannelIdRequest(buffer, 0, (ushort)buffer.Length, m_TunnelParams.ChannelId, m_TunnelParams.UserName, m_TunnelParams.Password);
            var response = await TunnelSupport.WriteRequestAndReadSignalingFrame(stream, buffer, 0, length, (ushort)buffer.Length);
            // Only the function byte is checked: 0x84 passes, while an error-flagged reply (0x44)
            // or any other function throws.
            if (response.Function != (TunnelSupport.SignalingFunction.UseChannelId | TunnelSupport.SignalingFunction.ResponseMask))
            {
                throw new ArgumentException("Error response from the tunnel server.");
            }
        }

        #region IRalrovoSerializable Members

        /// <summary>
        /// Must read in the order WriteTo writes: base data first, then the tunnel parameters under
        /// the name tp.
        /// </summary>
        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            m_TunnelParams = reader.ReadObject<TunnelParameters>("http://dev.vendor.example/rt2com", "tp");
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            writer.WriteObject("http://dev.vendor.example/rt2com", "tp", (IRalrovoSerializable)m_TunnelParams);
        }

        public override string DefaultName { get { return "dsComChan"; } }

        #endregion

    }
}
