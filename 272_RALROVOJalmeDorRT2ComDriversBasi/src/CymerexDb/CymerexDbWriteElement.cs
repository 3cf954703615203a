using RALROVO.Core.Persistence.Serialization;
using RALROVO.JalmeDor.RT2Com.Shared;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.CymerexDb
{
    /// <summary>
    /// třída rozšiřující <see cref="WriteElement" /> o potřebné adresní atributy
    ///</summary>
    [SerializationGuid("8A323D3B-A786-4ACC-99F6-070EF2A8DC11")]
    public class CymerexDbWriteElement : WriteElement
    {
        /// <summary>
        /// Stays null until set or read, since the parameterless constructor leaves it unset.
        /// </summary>
        private CymerexDbElementAddr m_Addr;
        /// <summary>
        /// adresa pro zápis/čtení
        /// </summary>
        public CymerexDbElementAddr Addr
        {
            get { return m_Addr; }
            set { m_Addr = value; }
        }

        /// <summary>
        /// konstruktor pro tvorbu objektu při deserializaci
        /// </summary>
        public CymerexDbWriteElement()
        {
        }

        /// <summary>
        /// serializace objektu z obsahu, který je v reader, interface použivany
        /// pro serializaci nebo deserializaci objektu ze streamu, dat atp.
        /// </summary>
        /// <param name="reader">rozhrani reader, je to zobecnena predloha serializace</param>
        public override void ReadFrom(IReader reader)
        {
            // The namespace and element name "a" must match those used in WriteTo, or a stored
            // element reads back without its address.
            m_Addr = reader.ReadObject<CymerexDbElementAddr>("http://dev.jalmedor.example/rt2com", "a");
        }


        /// <summary>
        /// naserializuje obsah této aplikačni zpráv specifickou pro danou implementaci
        /// </summary>
        /// <param name="writer">rozhrani pro zapis do seralizovaneho stramu /buseru /db...</param>
        public override void WriteTo(IWriter writer)
        {
            // Only the address is written; a null m_Addr is handed to the writer as is.
            writer.WriteObject("http://dev.jalmedor.example/rt2com", "a", m_Addr);
        }
    }
}
