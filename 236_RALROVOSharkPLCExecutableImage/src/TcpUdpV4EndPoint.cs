using System;
using System.IO;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage
{
  /// <summary>
  /// <para>
  ///   The IPv4 TCP/UDP end point of a communication channel.
  /// </para>
  /// </summary>
  public class TcpUdpV4EndPoint : TcpUdpEndPoint
  {
    #region Constructors

    /// <summary>
    /// <para>
    ///   The public constructor <see cref="TcpUdpV4EndPoint"/>.
    /// </para>
    /// </summary>
    /// <param name="image">The parent instance of the executable image</param>
    /// <param name="ipAddress">The IPv4 address of the remote side</param>
    /// <param name="port">The remote port</param>
    /// <param name="localPort">The local port</param>
    /// <param name="timeout">The communication timeout</param>
    /// <param name="channelId">The channel identifier</param>
    public TcpUdpV4EndPoint(SharkExecutableImage image, UInt32 ipAddress, UInt32 port, UInt32 localPort, TimeSpan timeout, UInt32 channelId)
      : base(image, channelId)
    {
      m_IpAddress = ipAddress;
      m_Port = port;
      m_LocalPort = localPort;
      m_Timeout = timeout;
    }
    #endregion

    #region Public Methods

    /// <summary>
    /// <para>
    ///   The <see cref="Write(BinaryWriter,UidMapper,UInt64)" /> method writes this instance to the
    ///   writer <see cref="BinaryWriter" />.
    /// </para>
    /// </summary>
    /// <param name="bw"> The binary writer. </param>
    /// <param name="uidMapper"> The Uid mapper. </param>
    /// <param name="channelSectionVersion"> The version of the channel section. </param>
    public override void Write(BinaryWriter bw, UidMapper uidMapper, UInt64 channelSectionVersion)
    {
      // The base part of the end point comes first, so the reader sees the common channel fields
      // before the IPv4-specific bytes.
      base.Write(bw, uidMapper, channelSectionVersion);

      // A leading zero byte precedes the address block; the layout depends on it, so it must stay
      // even though it carries no value.
      GenericBitConverter.WriteUInt8(m_Image.Endianness, (byte)0, bw);

      // A missing address is not written as a placeholder: writing stops with an exception,
      // leaving the bytes already emitted in the stream.
      if (m_IpAddress.HasValue)
      {
        // A second zero byte sits directly before the 32-bit address.
        GenericBitConverter.WriteUInt8(m_Image.Endianness, (byte)0, bw);
        GenericBitConverter.WriteUInt32(m_Image.Endianness, m_IpAddress.Value, bw);
      }
      else
      {
        throw new ArgumentException("Bad IP address specification.");
      }

      GenericBitConverter.WriteUInt32(m_Image.Endianness, m_Port, bw);

      // Local port and timeout exist only from channel section version 2; older versions end after
      // the remote port.
      if (channelSectionVersion >= 2)
      {
        GenericBitConverter.WriteUInt32(m_Image.Endianness, m_LocalPort, bw);
        // The timeout is stored as whole milliseconds; fractions are dropped, so 4.5 ms is written
        // as 4. Spans beyond the 32-bit range do not round-trip.
        GenericBitConverter.WriteUInt32(m_Image.Endianness, (UInt32)m_Timeout.TotalMilliseconds, bw);
      }

      // The driver section follows the end point fields, so it must be written last.
      DriverSection.Write(bw, uidMapper);
    }
    #endregion

    #region Private members

    /// <summary>
    /// The IPv4 address of the remote side.
    /// </summary>
    private UInt32? m_IpAddress;

    /// <summary>
    /// The remote port.
    /// </summary>
    private UInt32 m_Port;

    /// <summary>
    /// The local port.
    /// </summary>
    private UInt32 m_LocalPort;

    /// <summary>
    /// The communication timeout. The default is 4 seconds.
    /// </summary>
    private TimeSpan m_Timeout = TimeSpan.FromSeconds(4);
    #endregion
  }
}
