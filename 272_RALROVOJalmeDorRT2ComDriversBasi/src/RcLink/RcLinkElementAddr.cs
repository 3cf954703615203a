/*
 * Identifies one RcLink data point and the interface it is reached through, and persists every
 * field as a separate attribute. Read and write elements embed it as their address.
 */
using System;

using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Serialization;


namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.RcLink
{
    [SerializationGuid("65AB9F58-897B-4689-AE23-AA8A8C2EF7F3")]
    public struct RcLinkElementAddr : IRalrovoSerializable
    {
        /// <summary>
        /// Equipment, group and number are stored as three separate attributes.
        /// </summary>
        public RcLinkDPAddress DPAddress;
        public byte InterfaceNo;
        public int DriverDllId;
        public int MaxTpgItemsInDay;
        public RcInterfaceType InterfaceType;


        #region IRalrovoSerializable members

        public string DefaultName => "rclinkAddr";

        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(this.GetType());

        public void ReadFrom(IReader reader)
        {
            DPAddress.Equipment = reader.ReadValueAsAttribute<uint>("http://dev.jalmedor.eu/rt2com", "eq", 0);
            DPAddress.Group = reader.ReadValueAsAttribute<uint>("http://dev.jalmedor.eu/rt2com", "gr", 0);
            DPAddress.Number = reader.ReadValueAsAttribute<uint>("http://dev.jalmedor.eu/rt2com", "no", 0);
            InterfaceNo = reader.ReadValueAsAttribute<byte>("http://dev.jalmedor.eu/rt2com", "ifNo", 0);
            // Missing attributes default to 0, except the interface type, which defaults to
            // Analog, and MaxTpgItemsInDay, which defaults to 8.
            InterfaceType = reader.ReadValueAsAttribute<RcInterfaceType>("http://dev.jalmedor.eu/rt2com", "ifType", RcInterfaceType.Analog);
            DriverDllId = reader.ReadValueAsAttribute<int>("http://dev.jalmedor.eu/rt2com", "dllId", 0);
            MaxTpgItemsInDay = reader.ReadValueAsAttribute<int>("http://dev.jalmedor.eu/rt2com", "maxTpg", 8);
        }

        public void WriteTo(IWriter writer)
        {
            // Written under the same attribute names that ReadFrom expects.
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/rt2com", "eq", DPAddress.Equipment);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/rt2com", "gr", DPAddress.Group);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/rt2com", "no", DPAddress.Number);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/rt2com", "ifNo", InterfaceNo);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/rt2com", "ifType", InterfaceType);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/rt2com", "dllId", DriverDllId);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/rt2com", "maxTpg", MaxTpgItemsInDay);
        }

        #endregion // IRalrovoSerializable members
    }
}
