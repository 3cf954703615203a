using System;
using System.Security.Cryptography;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client.DataTypes;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client
{
    /// <summary>
    /// Constants
    /// </summary>
    public class Constants
    {
        /// <summary>
        /// Version - allways 1
        /// </summary>
        public const byte Version = 1;

        /// <summary>
        /// Bits in octet for control is network layer message
        /// </summary>
        public const byte ControlNLM = 7;

        /// <summary>
        /// Bits in octet for control destination 
        /// </summary>
        public const byte ControlDest = 5;

        /// <summary>
        /// Bits in octet for control source
        /// </summary>
        public const byte ControlSrc = 3;

        /// <summary>
        /// Bits in octet for control expected reply
        /// </summary>
        public const byte ControlExpReply = 2;

        /// <summary>
        /// Bits in pdu type for segented message
        /// </summary>
        public const byte SegMessage = 3;

        /// <summary>
        /// Bits in PDU type for more follows
        /// </summary>
        public const byte MoreFollows = 2;

        /// <summary>
        /// Bits in pdu type for segment response / seg response accepted
        /// </summary>
        public const byte SegRespAccepted = 1;

        /// <summary>
        /// Binary full zero value
        /// </summary>
        public const byte ControlNormal = 0;
    } // class Constants
} // namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client
