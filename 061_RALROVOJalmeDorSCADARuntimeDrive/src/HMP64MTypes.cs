/*
 * Enumerations for the HMP64M telegram fields and variable roles that the driver and the address
 * class read.
 */
using System;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.HMP64M
{
	#region Protocol Enums
  /// <summary>
  /// REQ_RSP variables get standard read requests. Querry variables are filled from querry
  /// telegrams, and UpdateItem sends no standard read for them.
  /// </summary>
  public enum CommunicationType 	// CommunicationType
  {
	
    REQ_RSP = 0x00,
    Querry = 0x01
  }


  // Telegram Type
  enum TelegramType // TelegramType
  { 
	
    /// <summary>
    /// Combined into header byte 4 by the Build methods; the driver only sends Standard.
    /// </summary>
    Standard = 0x00,
    Response = 0x01,
    Querry = 0x02
  }

  public enum MemoryDestination  // MemoryDestination
  {
	
    /// <summary>
    /// The values occupy bits 5 and 6, so they can be ORed into byte 6 of a telegram.
    /// </summary>
    RAM = 0x00,
    EEPROM_SET = 0x20,
    EEPROM_DATA = 0x40,
    ROM = 0x60

  }

	public enum VariableType
	{
		UserDefined = 0x00,
		QuarterMaxT1 = 0x01,
		QuarterMaxT2 = 0x02,
		TechnologyMaxT1 = 0x03,
		TechnologyMaxT2 = 0x04,
		QuarterTime = 0x05,

		Outputs = 0x06,
		SystemStatus = 0x07,
		TimeInQuarter = 0x08,
		/// <summary>
		/// Decoded specially from querry data, while only the four maximum types can be written.
		/// </summary>
		ConsumptionEstimate = 0x09,
		CounterMainMeter = 0x0A,
		ImpulseTimeMainMeter = 0x0B,
		Counter1 = 0x0C,
		ImpulseTime1 = 0x0D,
		Counter2 = 0x0E,
		ImpulseTime2 = 0x0F
	}
	#endregion





}
