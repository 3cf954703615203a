/*
 * Holds the connection settings of one device of this driver (a slave id, a proxy id, a user and a
 * password) on top of the groups and elements handled by the generic Device base. ReadFrom and
 * WriteTo persist the four settings as attributes and then pass the reader or writer to the base
 * class for its own data.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.JalmeDor.RT2Com.Shared;

#nullable enable

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.SscpNative
{
    [SerializationGuid("44479AA2-BD72-4BE7-A07A-235737C84E91")]
    public class SscpDevice : Device<SscpReadGroup, SscpReadElement, SscpWriteElement>
    {
        public byte SlaveId { get; private set; }

        public string ProxyId { get; private set; }

        public string User { get; private set; }

        public string Password { get; private set; }

        /// <summary>
        /// Leaves every setting at its default until ReadFrom fills it in.
        /// </summary>
        public SscpDevice()
        { 
        }

        public SscpDevice(byte slaveId, string proxyId, string user, string password)
        {
            SlaveId = slaveId;
            ProxyId = proxyId;
            User = user;
            Password = password;
        }

        /// <summary>
        /// A missing attribute yields the given default: 0 for the slave id and an empty string for
        /// the others. The names must match those used in WriteTo, because values are looked up by
        /// name.
        /// </summary>
        public override void ReadFrom(IReader reader)
        {
            SlaveId = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/rt2com", "sId", (byte)0);
            ProxyId = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/rt2com", "pId", string.Empty);
            User = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/rt2com", "u", string.Empty);
            Password = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/rt2com", "p", string.Empty);

            base.ReadFrom(reader);
        }
        public override void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/rt2com", "sId", SlaveId);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/rt2com", "pId", ProxyId);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/rt2com", "u", User);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/rt2com", "p", Password);

            base.WriteTo(writer);
        }
    }
}
