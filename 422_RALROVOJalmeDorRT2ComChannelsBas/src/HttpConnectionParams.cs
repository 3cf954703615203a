/*
 * Holds one HTTP endpoint's base URL and priority and persists both as attributes, reading an
 * empty URL and priority 0 when they are absent.
 */
using System;
using RALROVO.Core.License;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.JalmeDor.RT2Com.Shared;

namespace RALROVO.JalmeDor.RT2Com.Channels.BasicTransport
{
    [SerializationGuid("D1CB30DD-90F2-454D-8AE3-03CFD2BC67DA")]
    public struct HttpConnectionParams : IRalrovoSerializable
    {
        /// <summary>
        /// Used by HttpCommunicationChannel as the client's base address, so it must be an absolute
        /// URI.
        /// </summary>
        public string BaseUrl;
        public int Priority;

        #region IRalrovoSerializable implementation
        public string DefaultName => "httpParams";
        public Guid TypeId
        {
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(this.GetType());
            }
        }

        public void ReadFrom(IReader reader)
        {
            this.BaseUrl = reader.ReadValueAsAttribute<string>("http://dev.vendor.example/rt2com", "baseUrl", String.Empty);
            this.Priority = reader.ReadValueAsAttribute<int>("http://dev.vendor.example/rt2com", "prior", 0);
        }

        /// <summary>
        /// Writes both values unconditionally, so reading the output back restores the same pair
        /// rather than the defaults.
        /// </summary>
        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute<string>("http://dev.vendor.example/rt2com", "baseUrl", this.BaseUrl);
            writer.WriteValueAsAttribute<int>("http://dev.vendor.example/rt2com", "prior", this.Priority);
        }
        #endregion
    }
}
