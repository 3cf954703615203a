/*
 * Shared enumerations: the error kind set before each OnCommunicationError raise, the telegram
 * types whose values the driver sends as a request byte, and the value kinds that fix how many
 * bytes ParseValue reads and how it scales them.
 */
using System;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;


using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Kostal
{
      /// <summary>
      /// Type of CommunicationError.
      /// </summary>
      public enum CommunicationErrorKind : int
      { 
            /// <summary>
            /// Error related to communication path/line.
            /// </summary>
            LinkLayerError, 
            /// <summary>
            /// Value encoding error.
            /// </summary>
            UnexpectedValueEncodingError 
      };

      /// <summary>
      /// Each value is cast to a byte and sent as the data-type byte of the request, and each type
      /// has its own response length and address base in BuildRequestTelegram.
      /// </summary>
      public enum TelegramType: int
      {
            BasicMetering = 67, //0x43,
            TotalEnergy = 69, //0x45,
            DayEnergy = 157, //0x9D,
            Status = 87,//0x57,
            Name = 68, //0x44,
            SerialNumber = 80

      };


	
      public enum ValueKind : int
      {
            /// <summary>
            /// Metering
            /// </summary>
            Voltage = 0,
            Current = 1,
            Power = 2,
            Energy = 3,
            SerialNumberBCD = 4,
            SerialNumberASCII = 5,
            Name = 6,
            UInt16 = 7,
            Byte =8,
           
      };



}
