/*
 * Write element that carries the address of the remote element to set, persisted as its only
 * attribute under the same key that read elements use.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.Splc;
using RALROVO.JalmeDor.RT2Com.Shared;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.SplcNative
{
    [SerializationGuid("5DDC9DBF-A6BD-458B-A6AB-F661DB0E3A64")]
    public class SplcWriteElement : WriteElement
    {        
        SplcElementAddr m_Addr;
        public SplcElementAddr Addr
        {
            get { return m_Addr; }
            set { m_Addr = value; }
        }
        
        public SplcWriteElement()
            :
            base()
        {            
        }

        public override void ReadFrom(IReader reader)
        {
            m_Addr = reader.ReadObject<SplcElementAddr>("http://schemas.example/rt2com", "a");
        }

        public override void WriteTo(IWriter writer)
        {
            writer.WriteObject("http://schemas.example/rt2com", "a", m_Addr);
        }
    }
}
