/*
 * Contract for the type-specific settings of an MPC address: reading them from XML, writing them
 * to XML and making a copy.
 */
using System.Xml;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.MPC
{
    public interface IMPCHwAddressParameters
    {       
        void LoadCommunicationParametersFromXMLImplementation(System.Xml.XmlReader comm_params_reader, MPCDriverImplementation parentDriver);
        void SaveCommunicationParametersToXMLImplementation(System.Xml.XmlWriter text_writer);

        IMPCHwAddressParameters CloneCommunicationParameters();
    }
}
