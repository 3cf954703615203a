/*
 * Holds the one-byte meter address that the IChecker driver puts into each request, and stores it
 * as an Address element inside the CommParams XML. Loading first resets the address to 0 and then
 * reads elements until the closing CommParams tag. Saving writes that single element back.
 * ReadFrom and WriteTo route the generic serializer through these two XML methods. The read and
 * write address strings are the same: the letter a followed by the decimal address.
 */
using System;

using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

using System.Xml;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.IChecker
{
    /// <summary>
    /// Communication parameters for IChecker meter
    /// <Page>
    /// <ul>
    /// <li>The address field in the CommParams tag is the address with which the meter is addressed
    /// </ul>
    /// </Page>
    /// </summary>
    public class ICheckerAddress : ICommunicationParameters
    {
        public string DefaultName => "iCheckerAddress";
        /// <summary>
        /// Reading and writing pass through LegacyXmlSerialization, with
        /// LoadCommunicationParametersFromXML and SaveCommunicationParametersToXML as the
        /// callbacks.
        /// </summary>
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadCommunicationParametersFromXML);
        public System.Guid TypeId => GetType().GUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveCommunicationParametersToXML);
        #region Member variables

        /// <summary>
        /// Held as a byte, so only addresses 0–255 can be stored.
        /// </summary>
        private byte m_Address;                 // The address to read the value from

        #endregion

        #region Public properties

        /// <summary>
        /// Address property.
        /// <Page>
        /// <ul>
        /// <li>Use address when updating
        /// <li>Address identifies the meter
        /// </ul>
        /// </Page>
        /// </summary>
        public byte Address
        {
            get { return m_Address; }
            set { m_Address = value; }
        }

        #endregion

        #region Constructors
        public ICheckerAddress()
        {
            // Starts every new instance, and so every clone, at address 0.
            SetDefaultParameters();
        }
        #endregion

        #region ICommunicationParameters members

        public void SaveCommunicationParametersToXML(XmlWriter text_writer)
        {
            // Written as decimal text, so address 12 is saved as <Address>12</Address>.
            text_writer.WriteElementString("Address", XmlConvert.ToString(m_Address));
        }

        public Guid DriverGuid
        {
            get { return ICheckerDriver.DriverGUID; }
        }

        public void GetAddressStrings(out string read_address, out string write_address)
        {
            read_address = ReadAddressString;
            write_address = WriteAddressString;
        }

        public string ReadAddressString
        {
            get
            {
                // Address 5 gives "a5"; address 0 gives "a0".
                return "a" + m_Address;
            }
        }

        public string WriteAddressString
        {
            get
            {
                // Reading and writing use the same meter address, so both strings are identical.
                return ReadAddressString;
            }
        }

        public void LoadCommunicationParametersFromXML(XmlReader comm_params_reader)
        {
            // Resetting before parsing means a document without an Address element leaves the
            // address at 0, not at the previous value.
            SetDefaultParameters();

            // Parse the file and display each of the nodes.
            while (Auxiliary.ReadAndMoveToContent(comm_params_reader))
            {
                // Empty elements such as <Address/> are skipped and keep the default; other
                // element names are ignored.
                if (comm_params_reader.NodeType == XmlNodeType.Element && (comm_params_reader.IsEmptyElement == false))
                {
                    switch (comm_params_reader.LocalName)
                    {
                        case "Address":
                            // XmlConvert.ToByte throws for text outside 0–255 or non-numeric text,
                            // and this method does not catch it.
                            this.Address = XmlConvert.ToByte(comm_params_reader.ReadString());
                            break;
                    }
                }

                // Stops at the end of the enclosing CommParams element, so reading does not run
                // into the next sibling.
                if (comm_params_reader.LocalName == "CommParams" && comm_params_reader.NodeType == XmlNodeType.EndElement)
                {
                    // we are finishing the loading
                    break;
                }
            }
        }

        private void SetDefaultParameters()
        {
            this.Address = 0;
        }

        public ICommunicationParameters CloneCommunicationParameters()
        {
            // A new instance already has defaults, so only the address needs copying.
            ICheckerAddress clone = new ICheckerAddress();

            clone.Address = this.Address;
            
            return clone;
        }

        public CommunicationDataTypeDescription GetTypeDescription()
        {
            return new CommunicationDataTypeDescription();
        }

        #endregion
    }
}
