/*
 * Holds the settings for one UDP endpoint and reads and writes them as attributes through the
 * persistence reader and writer. UdpCommunicationChannel connects with Host and Port from entry 0
 * and binds locally only when LocalPort is nonzero. Absent attributes read as an empty host, zero
 * ports and priority, and a 30 s ReadTimeout.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.JalmeDor.RT2Com.Channels.BasicTransport
{
    [SerializationGuid("C9DEB9B1-B74F-078B-4148-2F0ADAF35FAA")]
    public struct UdpConnectionParams : IRalrovoSerializable
    {
        /// <summary>
        /// Public 3 s and 15 s values; ReadFrom's fallback for a missing timeout is 30 s, not
        /// DefaultTimeout.
        /// </summary>
        public static readonly TimeSpan MinTimeout = TimeSpan.FromSeconds(3.0);
        public static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(15.0);
        public string Host;
        public int Port;
        public int LocalPort;
        public int Priority;
        /// <summary>
        /// Applied to each receive by the channel; ReadBlockAsync's own timeout argument limits the
        /// total separately.
        /// </summary>
        public TimeSpan ReadTimeout;

        public string DefaultName => "udpParams";

        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(this.GetType());

        public void ReadFrom(IReader reader)
        {
            this.Host = reader.ReadValueAsAttribute<string>("http://schemas.vendor.example/rt2com", "host", string.Empty);
            this.Port = reader.ReadValueAsAttribute<int>("http://schemas.vendor.example/rt2com", "port", 0);
            this.LocalPort = reader.ReadValueAsAttribute<int>("http://schemas.vendor.example/rt2com", "lport", 0);
            this.Priority = reader.ReadValueAsAttribute<int>("http://schemas.vendor.example/rt2com", "prior", 0);
            this.ReadTimeout = reader.ReadValueAsAttribute<TimeSpan>("http://schemas.vendor.example/rt2com", "rTout", TimeSpan.FromSeconds(30.0));
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute<string>("http://schemas.vendor.example/rt2com", "host", this.Host);
            writer.WriteValueAsAttribute<int>("http://schemas.vendor.example/rt2com", "port", this.Port);
            // Only lport gets an extra 0 argument, the same 0 that ReadFrom falls back to.
            writer.WriteValueAsAttribute<int>("http://schemas.vendor.example/rt2com", "lport", this.LocalPort, 0);
            writer.WriteValueAsAttribute<int>("http://schemas.vendor.example/rt2com", "prior", this.Priority);
            writer.WriteValueAsAttribute<TimeSpan>("http://schemas.vendor.example/rt2com", "rTout", this.ReadTimeout);
        }
    }
}
