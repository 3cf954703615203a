/*
 * Declares the polarity and data point type enums for BACnet data points.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.IDE.Definitions.BacnetServerModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.MessageModel;
using RALROVO.SharkPLC.IDE.Definitions.PoemTreeModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.LibraryModel
{
   public enum BacnetPolarity
   {
      Normal = 0,
      Reverse = 1,
   }

   /// <summary>
   /// Each non-negative value equals the BacnetObject code of the same name, for example
   /// MultistateValue 19 is 0x13 and Schedule 17 is 0x11. The negative NotSet and AlarmAsMultistate
   /// stay outside that range.
   /// </summary>
   public enum BacnetDataPointType
   {
      AlarmAsMultistate = -2,
      NotSet = -1,
      
      AnalogInput = 0,
      AnalogOutput = 1,
      AnalogValue = 2,

      BinaryInput = 3,
      BinaryOutput = 4,
      BinaryValue = 5,

      EventEnrollment = 9,

      MultistateInput = 13,
      MultistateOutput = 14,
      MultistateValue = 19,

      Schedule = 17
   }

}
