/*
 * Declares numeric code sets used for M-Bus work: the meter medium, driver commands, the function
 * and data coding of a data record, combinable VIF extensions and, in the Hw namespace, a group
 * communication type. Every member has an explicit hex value, so a cast from a received or stored
 * integer lands on the matching name, and reordering the members changes no value.
 */
using System;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Nt;
using GT = RALROVO.Core.Gettext.GT;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
   /// <summary>
   /// Codes 0x10 to 0x15 have no member, so casting such a number gives an unnamed MbusMediumType
   /// value rather than an error, and Enum.IsDefined returns false for it.
   /// </summary>
   public enum MbusMediumType: int
   {
      Other                      = 0x00,
      Oil                        = 0x01,
      Electricity                = 0x02,
      Gas                        = 0x03,
      Heat_Outlet                = 0x04,
      Steam                      = 0x05,
      HotWater                   = 0x06,
      Water                      = 0x07,
      HeatCostAllocator          = 0x08,
      CompressedAir              = 0x09,
      CoolingLoadMeter_Outlet    = 0x0A,
      CoolingLoadMeter_Inlet     = 0x0B,
      Heat_Inlet                 = 0x0C,
      HeatCoolingLoadMeter       = 0x0D,
      BusSystem                  = 0x0E,
      Unknown                    = 0x0F,
      ColdWater                  = 0x16,
      DualWater                  = 0x17,
      Pressure                   = 0x18,
      ADConverter                = 0x19
   }
   /// <summary>
   /// No member is 0, so a default or uninitialized MbusDriverCommand matches none of the named
   /// commands.
   /// </summary>
   public enum MbusDriverCommand: int
   {
      SearchSlavesPrimary = 0x01,
      SearchSlavesSecondary = 0x02,
      ProcessMeter = 0x03,
      SetPrimaryAddress = 0x04,
      ProcessMeterWithIdent = 0x05,
   }

   public enum MbusFunctionField: int
   {
      Instantaneous = 0x00,
      Minimum = 0x01,
      Maximum = 0x02,
      ErrorState = 0x03,
   }


   /// <summary>
   /// The sixteen members cover 0x00 to 0x0F without gaps, so every four-bit value maps to a name.
   /// </summary>
   public enum MbusDataField: int
   {
      NoData = 0x00,
      Int8 = 0x01,
      Int16 = 0x02,
      Int24 = 0x03,
      Int32 = 0x04,
      Real32 = 0x05,
      Int48 = 0x06,
      Int64 = 0x07,
      Selection = 0x08,
      BCD2 = 0x09,
      BCD4 = 0x0A,
      BCD6 = 0x0B,
      BCD8 = 0x0C,
      Variable = 0x0D,
      BCD12 = 0x0E,
      Special = 0x0F
   }

   /// <summary>
   /// Values run from 0x00 to 0x24 without gaps.
   /// </summary>
   public enum CombinableVife : int
   {
      None = 0x00,
      Unknown = 0x01,
      PerSecond = 0x02,
      PerMinute = 0x03,
      PerHour = 0x04,
      PerDay = 0x05,
      PerWeek = 0x06,
      PerMonth = 0x07,
      PerYear = 0x08,
      PerRevolution = 0x09,
      IncrementPerInputPulseCh0 = 0x0A,
      IncrementPerInputPulseCh1 = 0x0B,
      IncrementPerOuputPulseCh0 = 0x0C,
      IncrementPerOuputPulseCh1 = 0x0D,
      PerLitre = 0x0E,
      PerM3 = 0x0F,
      PerKg = 0x10,
      PerKelvin = 0x11,
      PerKwh = 0x12,
      PerGJ = 0x13,
      PerKw = 0x14,
      PerKelvinLitre = 0x15,
      PerVolt = 0x16,
      PerAmper = 0x17,
      MultipliedBys = 0x18,
      MultipliedBysVolt = 0x19,
      MultipliedBysAmper = 0x1A,
      AccuOnlyIfPositive = 0x1B,
      AccuAbsValueOnlyIfNegative = 0x1c,
      PhaseL1 = 0x1D,
      PhaseL2 = 0x1E,
      PhaseL3 = 0x1F,
      Neutral = 0x20,
      PhaseL1L2 = 0x21,
      PhaseL2L3 = 0x22,
      PhaseL3L1 = 0x23,
      AccumulatedPosNegContribution = 0x24
   }
}

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
   /// <summary>
   /// Backed by byte instead of int like the enums above, so a value cast to this type must fit in
   /// 0 to 255.
   /// </summary>
   public enum MbusGroupCommunicationType : byte
   {
      VariableStructure = 0x00,
      FixedStructure = 0x01, 
      RequestSelection = 0x02,
   }
}
