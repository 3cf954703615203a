/*
 * Holds the settings for one serial port (name, handshake, parity, stop bits, baud rate, data bits
 * and read timeout) and persists each one as an attribute. Missing attributes read back as an
 * empty port name, no handshake, no parity, one stop bit, 9600 baud, 8 data bits and a 3 second
 * timeout. SerialCommunicationChannel passes the first set's values straight to the SerialPort it
 * creates.
 */
using System;
using System.IO.Ports;
using RALROVO.Core.License;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.JalmeDor.RT2Com.Shared;

namespace RALROVO.JalmeDor.RT2Com.Channels.BasicTransport
{
    [SerializationGuid("1483FF83-EB3A-40F9-8C24-6B826685226B")]
    public struct SerialConnectionParams : IRalrovoSerializable
    {
        #region parameters
        /// <summary>
        /// Passed to the SerialPort constructor together with baud rate, parity, data bits and stop
        /// bits, and reported by the channel's ToString.
        /// </summary>
        public string PortName;

        public Handshake Handshake;

        public Parity Parity;

        public StopBits StopBits;

        public int BaudRate;

        public int DataBits;

        /// <summary>
        /// Converted to whole milliseconds for SerialPort.ReadTimeout when the channel creates its
        /// port, e.g. 3 s becomes 3000.
        /// </summary>
        public TimeSpan ReadTimeout;
        #endregion

        #region IRalrovoSerializable implementation
        public string DefaultName => "SerialParams";
        public Guid TypeId
        {
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(this.GetType());
            }
        }

        public void ReadFrom(IReader reader)
        {
            this.PortName = reader.ReadValueAsAttribute<string>("http://dev.vendor.example/rt2com", "portName", String.Empty);
            this.Handshake = reader.ReadValueAsAttribute<Handshake>("http://dev.vendor.example/rt2com", "handShake", Handshake.None);
            this.Parity = reader.ReadValueAsAttribute<Parity>("http://dev.vendor.example/rt2com", "parity", Parity.None);
            this.StopBits = reader.ReadValueAsAttribute<StopBits>("http://dev.vendor.example/rt2com", "stopBits", StopBits.One);
            this.BaudRate = reader.ReadValueAsAttribute<int>("http://dev.vendor.example/rt2com", "baudRate", 9600);
            this.DataBits = reader.ReadValueAsAttribute<int>("http://dev.vendor.example/rt2com", "dataBits", 8);
            this.ReadTimeout = reader.ReadValueAsAttribute<TimeSpan>("http://dev.vendor.example/rt2com", "rTout", TimeSpan.FromSeconds(3));
        }

        /// <summary>
        /// Writes all seven fields unconditionally, so reading the output back restores the stored
        /// values rather than the defaults.
        /// </summary>
        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute<string>("http://dev.vendor.example/rt2com", "portName", this.PortName);
            writer.WriteValueAsAttribute<Handshake>("http://dev.vendor.example/rt2com", "handShake", this.Handshake);
            writer.WriteValueAsAttribute<Parity>("http://dev.vendor.example/rt2com", "parity", this.Parity);
            writer.WriteValueAsAttribute<StopBits>("http://dev.vendor.example/rt2com", "stopBits", this.StopBits);
            writer.WriteValueAsAttribute<int>("http://dev.vendor.example/rt2com", "baudRate", this.BaudRate);
            writer.WriteValueAsAttribute<int>("http://dev.vendor.example/rt2com", "dataBits", this.DataBits);
            writer.WriteValueAsAttribute<TimeSpan>("http://dev.vendor.example/rt2com", "rTout", this.ReadTimeout);
        }
        #endregion 
    } 
}
