/*
 * Declares BACnet enums for the hardware model: property and object codes, command priority
 * levels, network address kinds, notification kinds and group query modes.
 */
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
   /// <summary>
   /// Custom is 0xFFFF, above every listed code, so it cannot collide with them.
   /// </summary>
   public enum BacnetProperty
   {
      PresentValue = 0x55,
      Custom = 0xFFFF
   }

   public enum BacnetObject
   {
      AnalogInput = 0x00,
      AnalogOutput = 0x01,
      AnalogValue = 0x02,
      BinaryInput = 0x03,
      BinaryOutput = 0x04,
      BinaryValue = 0x05,
      Calendar = 0x06,
      Device = 0x08,
      EventEnrollment = 0x09,
      Loop = 0x0C,
      MultistateInput = 0x0D,
      MultistateOutput = 0x0E,
      NotificationClass = 0x0F,
      Schedule = 0x11,
      MultistateValue = 0x13,
      Custom = 0xFFFF
   }

  
   /// <summary>
   /// None is 0 and the named levels run from 1 to 16 (0x10), so every level fits in one byte.
   /// </summary>
   public enum BacnetPriorityLevel
   {
      None = 0x00,
      ManualLifeSafety = 0x01,
      AutomaticLifeSafety = 0x02,

      Prio3 = 0x03,

      CriticalEquipmentControlMan = 0x04,
      CriticalEquipmentControlAuto = 0x05,
      MinimumOnOff = 0x06,
      ManualOperatorSwitch = 0x07,
      ManualOperatorUnit = 0x08,
      Prio9 = 0x09,
      Prio10 = 0x0A,
      Prio11 = 0x0B,
      Prio12 = 0x0C,
      Prio13 = 0x0D,
      SpecificCommandControl = 0x0E,
      ProgramControl = 0x0F,
      SystemControl = 0x10
   }

   /// <summary>
   /// Members after Ethernet count up implicitly, so IPv4 is 8 and None is 9. Inserting a member
   /// would shift None and every value after it.
   /// </summary>
   public enum NetworkAddressType
   {
      Ethernet = 0,
      Arcnet,
      MasterSlave,
      LonTalkDomainBroadcast,
      LonTalkMulticast,
      LonTalkUnicast,
      LonTalkNeuronId,
      Broadcast,
      IPv4,
      None
   };
   
   public enum BacnetNotifyType
   {
      Alarm = 0,
      Event,
      AckNotification
   }
   
   public enum BacnetGroupQueryMode
   {
      MultipleQuery = 0,
      SingleQuery
   }
}
