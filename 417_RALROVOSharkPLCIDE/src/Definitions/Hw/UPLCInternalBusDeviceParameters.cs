/*
 * Device parameters for the internal bus that add no settings of their own and only report the
 * shared UPLCInternalBusProtocol.Key as their defining protocol.
 */
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{   
    public class UPLCInternalBusDeviceParameters : DeviceParameters
    {
        public override Protocol DefiningProtocol
        {
            get
            {
                return UPLCInternalBusProtocol.Key;
            }
        }
    }

}
