/*
 * Holds the channel id, user name and password that the tunnel handshake sends, and persists each
 * one as a string attribute.
 */
using RALROVO.Core.Persistence.Serialization;
using System;

namespace RALROVO.JalmeDor.RT2Com.Channels.DataSpy
{
    [SerializationGuidAttribute("780CF6BA-8808-46BC-8B20-6887ECCB909E")]
    public struct TunnelParameters : IRalrovoSerializable
    {
        public string ChannelId;
        public string UserName;
        public string Password;

        #region IRalrovoSerializable Members

        public string DefaultName { get { return "tp"; } }

        /// <summary>
        /// The serialization identity comes from the SerializationGuidAttribute on this struct, via
        /// SerializationGuidAttribute.GetTypeGuid.
        /// </summary>
        public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(GetType()); } }

        /// <summary>
        /// An attribute that is missing is read as an empty string rather than null.
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            ChannelId = reader.ReadValueAsAttribute<string>("http://dev.vendor.example/rt2com", "chId", String.Empty);
            UserName = reader.ReadValueAsAttribute<string>("http://dev.vendor.example/rt2com", "u", String.Empty);
            Password = reader.ReadValueAsAttribute<string>("http://dev.vendor.example/rt2com", "p", String.Empty);
        }

        /// <summary>
        /// The attribute names must match the ones ReadFrom expects.
        /// </summary>
        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute<string>("http://dev.vendor.example/rt2com", "chId", ChannelId, string.Empty);
            writer.WriteValueAsAttribute<string>("http://dev.vendor.example/rt2com", "u", UserName, string.Empty);
            writer.WriteValueAsAttribute<string>("http://dev.vendor.example/rt2com", "p", Password, string.Empty);
        }

        #endregion
    }
}
