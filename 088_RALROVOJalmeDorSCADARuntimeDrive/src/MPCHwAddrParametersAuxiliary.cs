/*
 * Parameters for the address types that carry no settings of their own: saving writes nothing,
 * loading consumes no XML nodes and leaves the reader where it was, and a clone is a new empty
 * instance.
 */
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.MPC
{
    public class MPCHwAddrParametersAuxiliary : IMPCHwAddressParameters
    {   
        

        public MPCHwAddrParametersAuxiliary()
        {
        }        

        public void SaveCommunicationParametersToXMLImplementation(System.Xml.XmlWriter text_writer)
        {
            
        }

        public void LoadCommunicationParametersFromXMLImplementation(System.Xml.XmlReader comm_params_reader, MPCDriverImplementation parentDriver)
        {
           
        }

        public IMPCHwAddressParameters CloneCommunicationParameters()
        {
            MPCHwAddrParametersAuxiliary ret = new MPCHwAddrParametersAuxiliary();
            return ret;
        }        
    }
}
