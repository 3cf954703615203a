/*
 * Group parameters for the internal bus, tied to the shared protocol key.
 */
using System;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{    
    public class UPLCInternalBusGroupParameters : GroupParameters
    {
        public override Protocol DefiningProtocol
        {
            get
            {
                return UPLCInternalBusProtocol.Key;
            }
        }

        /// <summary>
        /// Names UPLCInternalBusDataPointParameters as the data-point parameter type that this
        /// group pairs with.
        /// </summary>
        public override Type MatchParameterType
        {
            get
            {
                return typeof(UPLCInternalBusDataPointParameters);
            }
        }

    }

}
