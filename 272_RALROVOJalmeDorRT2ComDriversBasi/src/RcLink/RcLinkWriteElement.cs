/*
 * Configures one RcLink write target by its data point address, which is persisted as a nested
 * object.
 */
using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Serialization;

using RALROVO.JalmeDor.RT2Com.Shared;


namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.RcLink
{
    [SerializationGuid("B0B91709-836A-4C62-8EBD-89988ED53439")]
    public class RcLinkWriteElement : WriteElement
    {
        #region Instance data members

        private RcLinkElementAddr m_Addr;

        #endregion // Instance data members

        #region Instance properties

        public RcLinkElementAddr Addr
        {
            get => m_Addr;
            set => m_Addr = value;
        }

        #endregion // Instance properties

        public RcLinkWriteElement()
            : base()
        {
        }

        #region IRalrovoSerializable members

        public override void ReadFrom(IReader reader)
        {
            // The address is the element's only persisted configuration, and it is read and
            // written under the same name.
            m_Addr = reader.ReadObject<RcLinkElementAddr>("http://dev.jalmedor.eu/rt2com", "a");
        }

        public override void WriteTo(IWriter writer)
        {
            writer.WriteObject("http://dev.jalmedor.eu/rt2com", "a", m_Addr);
        }

        #endregion // IRalrovoSerializable members
    }
}
