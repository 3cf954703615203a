/*
 * Describes where one OPC DA item lives, as an item name plus an access path, and persists that
 * pair as CommParams XML. ReadFrom and WriteTo hand the persistence reader and writer to the
 * shared legacy XML helper, which calls back into LoadCommunicationParametersFromXML and
 * SaveCommunicationParametersToXML. The item name alone serves as both the read and the write
 * address. The access path is stored, saved and cloned, but it plays no part in the address
 * strings.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using System.Runtime.InteropServices;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.OPCDA
{
    [XmlTypeAttribute(Namespace = "http://dev.scada-driver.example/drivers/opc", TypeName="opcItemAddr")]
    public class OPCItemAddress : ICommunicationParameters
    {
        public string DefaultName => "oPCItemAddress";
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadCommunicationParametersFromXML);
        /// <summary>
        /// Taken from the runtime type through reflection, so a subclass reports its own GUID
        /// instead of this class's.
        /// </summary>
        public System.Guid TypeId => GetType().GUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveCommunicationParametersToXML);
        public OPCItemAddress() {
            this.m_item_name = "";
        }

        private string m_access_path = "";
        public string AccessPath
        {
            get { return this.m_access_path; }
            set { this.m_access_path = value; }
        }

        private string m_item_name;
        [XmlElement("itemName")]
        public string ItemName {
            get {
                return this.m_item_name;
            }
            set {
                this.m_item_name = value;
            }
        }

        /// <summary>
        /// Clears the item name first, then walks nodes until the closing CommParams element or
        /// until the helper reports no more content. Only elements with content are read, so
        /// &lt;ItemName/&gt; leaves the name empty, and an absent or empty AccessPath keeps
        /// whatever value the object already had. Each node is matched by local name, so the order
        /// of the two elements does not matter.
        /// </summary>
        public void LoadCommunicationParametersFromXML(XmlReader comm_params_reader)
        {

            m_item_name = string.Empty;


            const string COMMPARAMS_NODE_NAME = "CommParams";
            const string PATH_NODE = "AccessPath";
            const string ITEMNAME_NODE = "ItemName";
            bool read_continue = Auxiliary.ReadAndMoveToContent(comm_params_reader);
            while (read_continue)
            {
                if ((comm_params_reader.NodeType == XmlNodeType.Element) && !comm_params_reader.IsEmptyElement)
                {
                    if (comm_params_reader.LocalName == PATH_NODE)
                    {
                        this.m_access_path = comm_params_reader.ReadString();
                        

                    }
                    if (comm_params_reader.LocalName == ITEMNAME_NODE)
                    {
                        this.m_item_name = comm_params_reader.ReadString();
                    }

                }
                // Stopping at the CommParams end tag keeps the loop from consuming XML that
                // belongs to whatever encloses these parameters.
                if ((comm_params_reader.LocalName == COMMPARAMS_NODE_NAME) && (comm_params_reader.NodeType == XmlNodeType.EndElement))
                {
                    break;
                }
                read_continue = Auxiliary.ReadAndMoveToContent(comm_params_reader);
            }
        }

        /// <summary>
        /// Writes only the two child elements, always AccessPath then ItemName; no enclosing
        /// element is written here, and the loader does not depend on this order.
        /// </summary>
        public void SaveCommunicationParametersToXML(System.Xml.XmlWriter text_writer)
        {
            const string PATH_ELEM = "AccessPath";
            const string ITEMNAME_ELEM = "ItemName";
            text_writer.WriteElementString(PATH_ELEM, m_access_path);
            text_writer.WriteElementString(ITEMNAME_ELEM, m_item_name);

        }

        public System.Guid DriverGuid {
            get { return OPCDAUpdateDriver.DriverGUID; }
        }

        /// <summary>
        /// Both outputs are the item name, so reads and writes target the same OPC item and the
        /// access path is not included.
        /// </summary>
        public void GetAddressStrings(out string read_address, out string write_address) {
            read_address = this.m_item_name;
            write_address = this.m_item_name;
        }
        public string ReadAddressString {
            get {
                return this.m_item_name;
            }
        }
        public string WriteAddressString {
            get {
                return this.m_item_name;
            }
        }


        #region ICommunicationParameters Members

        /// <summary>
        /// Copies both fields into a fresh instance; strings are immutable, so the clone and the
        /// original share nothing that either can change.
        /// </summary>
        public ICommunicationParameters CloneCommunicationParameters()
        {
            OPCItemAddress new_addr = new OPCItemAddress();

            new_addr.ItemName = this.ItemName;
            new_addr.AccessPath = this.AccessPath;
            
            return new_addr;
        }



        #endregion


        #region ICommunicationParameters Members

        /// <summary>
        /// Returns a new default-constructed description on every call; no item-specific type
        /// information is filled in.
        /// </summary>
        public CommunicationDataTypeDescription GetTypeDescription()
        {
            return new CommunicationDataTypeDescription();
        }

        #endregion
    }//class

}//namespace
