/*
 * Write element that carries only an inspector address, saved and loaded as the child object a.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.JalmeDor.RT2Com.Shared;

namespace RALROVO.JalmeDor.RT2Com.Drivers.ScadaInspector
{
    [SerializationGuid(0xc10dde87, 0x9956, 0x4865, 0x86, 0xf2, 0x21, 0xd7, 0x90, 0xf7, 0xe7, 0xcb)]
    public class InspectorWriteElement : WriteElement
    {
        private InspectorElementAddr m_Addr;

        /// <summary>
        /// Read-only property; because the address is a struct, callers get a copy, and changing
        /// that copy does not change the element.
        /// </summary>
        public InspectorElementAddr Addr { get => m_Addr; }

        public InspectorWriteElement()
        {
        }

        public override void ReadFrom(IReader reader)
        {
            m_Addr = reader.ReadObject<InspectorElementAddr>("http://dev.jalmedor.eu/rt2com", "a");
        }

        public override void WriteTo(IWriter writer)
        {
            writer.WriteObject("http://dev.jalmedor.eu/rt2com", "a", m_Addr);
        }
    }
}
