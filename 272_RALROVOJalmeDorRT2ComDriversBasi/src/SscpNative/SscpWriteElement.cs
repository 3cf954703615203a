/*
 * Write-side counterpart of SscpReadElement. It carries only an SscpElementAddr, persisted as
 * child object a through ReadFrom and WriteTo.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.JalmeDor.RT2Com.Shared;
using Microsoft.Extensions.Logging;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.SscpNative
{
    [SerializationGuid("CD24393E-C3DB-40BF-A524-1A716C7823F1")]
    public class SscpWriteElement : WriteElement
    {

        private SscpElementAddr m_Addr;
        /// <summary>
        /// The address is a struct, so the getter returns a copy; setting a field on that copy does
        /// not change the stored address.
        /// </summary>
        public SscpElementAddr Addr
        {
            get { return m_Addr; }
            set { m_Addr = value; }
        }

        public SscpWriteElement()
        {
            
        }


        public override void ReadFrom(IReader reader)
        {
            m_Addr = reader.ReadObject<SscpElementAddr>("http://schemas.vendor.example/rt2com", "a");
        }

        public override void WriteTo(IWriter writer)
        {
            writer.WriteObject("http://schemas.vendor.example/rt2com", "a", m_Addr);
        }
    }
}
