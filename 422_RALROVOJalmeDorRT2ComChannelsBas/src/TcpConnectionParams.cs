/*
 * Holds one TCP endpoint's host, port, SSL and certificate-validation flags, priority and read
 * timeout, and persists them as attributes. The read timeout is held at or above MinTimeout (2 s)
 * by its property setter, which ReadFrom goes through, and WriteTo raises it to that floor before
 * writing. A missing timeout attribute reads as DefaultTimeout (15 s).
 */
using System;
using RALROVO.Core.License;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.JalmeDor.RT2Com.Shared;

namespace RALROVO.JalmeDor.RT2Com.Channels.BasicTransport
{
    [SerializationGuid("E4EE87FA-6AE6-44D1-886E-C11A1C0F3B9E")]
    public struct TcpConnectionParams : IRalrovoSerializable
    {
        
        #region ReadTimeout
        /// <summary>
        /// MinTimeout is the floor enforced by the setter and by WriteTo, DefaultTimeout is the
        /// value ReadFrom uses when none is stored, and OptimalTimeout is fixed at 30 s.
        /// </summary>
        public static readonly TimeSpan MinTimeout = TimeSpan.FromSeconds(2d);
        public static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(15d);
        public static readonly TimeSpan OptimalTimeout = TimeSpan.FromSeconds(30d);

        /// <summary>
        /// Backing field that bypasses the setter, so a default-constructed struct starts at
        /// TimeSpan.Zero until ReadTimeout is assigned or WriteTo clamps it.
        /// </summary>
        private TimeSpan m_ReadTimeout;
        public TimeSpan ReadTimeout 
        {
            get 
            { 
                return this.m_ReadTimeout;
            }
            set
            {
                // Example: assigning 500 ms stores 2 s, while assigning 20 s stores 20 s
                // unchanged.
                if (value < MinTimeout)
                {
                    value = MinTimeout;
                }
                this.m_ReadTimeout = value;
            }
        }
        #endregion
        #region remaining parameters

        public String Host;
        
        public int Port;

        public bool Ssl;
        
        public bool ValidateCertificate;

        public int Priority;
 
        #endregion

        #region IRalrovoSerializable implementation
        public string DefaultName => "tcpParams";
        public Guid TypeId
        {
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(this.GetType());
            }
        }

        public void ReadFrom(IReader reader)
        {
            // Missing attributes give an empty host, port 0, both flags false and priority 0.
            this.Host = reader.ReadValueAsAttribute<string>("http://dev.vendor.example/rt2com", "host", String.Empty);
            this.Port = reader.ReadValueAsAttribute<int>("http://dev.vendor.example/rt2com", "port", 0);
            this.Ssl = reader.ReadValueAsAttribute<bool>("http://dev.vendor.example/rt2com", "ssl", false);
            this.ValidateCertificate = reader.ReadValueAsAttribute<bool>("http://dev.vendor.example/rt2com", "validateCert", false);
            this.Priority = reader.ReadValueAsAttribute<int>("http://dev.vendor.example/rt2com", "prior", 0);
            // Goes through the setter, so a stored value below 2 s is read back as 2 s.
            this.ReadTimeout = reader.ReadValueAsAttribute<TimeSpan>("http://dev.vendor.example/rt2com", "rTout", TcpConnectionParams.DefaultTimeout);
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute<string>("http://dev.vendor.example/rt2com", "host", this.Host);
            writer.WriteValueAsAttribute<int>("http://dev.vendor.example/rt2com", "port", this.Port);
            writer.WriteValueAsAttribute<bool>("http://dev.vendor.example/rt2com", "ssl", this.Ssl, false);
            writer.WriteValueAsAttribute<bool>("http://dev.vendor.example/rt2com", "validateCert", this.ValidateCertificate, false);
            writer.WriteValueAsAttribute<int>("http://dev.vendor.example/rt2com", "prior", this.Priority);
            // Clamping assigns to this struct instance, so calling WriteTo on a default value also
            // changes its ReadTimeout from zero to 2 s.
            if (this.ReadTimeout < TcpConnectionParams.MinTimeout)
            {
                this.ReadTimeout = TcpConnectionParams.MinTimeout;
            }
            writer.WriteValueAsAttribute<TimeSpan>("http://dev.vendor.example/rt2com", "rTout", this.ReadTimeout, TimeSpan.Zero);
        }
        #endregion
    } 
}
