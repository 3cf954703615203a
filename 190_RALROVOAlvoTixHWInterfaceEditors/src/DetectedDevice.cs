/*
 * Turns one Modbus station's scan values into a display record: the raw type code selects a
 * DeviceType and a flag for the R-variant name, and the numeric fields are kept for hex display.
 * For most analog module types, the constructor also builds an ArrayList of HWDetail rows from two
 * packed range words; ExtractRanges unpacks them into 4-bit codes and a per-model pair of lookups
 * turns each code into a range text and a usage example. MXIO modules are the exception: their
 * range words are fetched from the station through the passed driver while the object is being
 * built. All state is set once in the constructor and only read afterwards.
 */
using System;
using System.Collections;

using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus;

namespace RALROVO.AlvoTix.HW.Interface.Editors.Caldelio
{
	internal class DetectedDevice
	{
		private byte m_station_address;
		private DeviceType m_device_type;
		private long m_firmware;
		private long m_status;
		private long m_comm_status;
		/// <summary>
		/// Null for every type whose switch case builds no detail list, including Unknown, so
		/// callers must check for null before iterating.
		/// </summary>
		private ArrayList m_hw_details;
		/// <summary>
		/// Set from bit 15 of the raw type code; it changes only the Device display name, not the
		/// DeviceType.
		/// </summary>
		private bool m_IsRType = false;

		public byte Address
		{
			get
			{
				return m_station_address;
			}
		}

		/// <summary>
		/// Display name built from the enum name. With the R flag set, the first character is
		/// replaced by 'R', so M210 from type 0x8021 shows as "R210"; MCIO2 is special-cased to
		/// "RCIO".
		/// </summary>
		public string Device
		{
			get
			{
				string devname = m_device_type.ToString();

				if ( m_IsRType && devname.Length > 0 )
				{
					if ( this.DeviceType == DeviceType.MCIO2 )
						devname = "RCIO";
					else
						devname = 'R' + devname.Substring( 1 );
				}

				return devname.ToString();
			}
		}

		public DeviceType DeviceType
		{
			get
			{
				return m_device_type;
			}
		}

		public string Firmware
		{
			get
			{
				// X4 pads to at least four hex digits, so firmware 0x12 shows as "0x0012"; larger
				// values simply get more digits.
				return string.Format( "0x{0:X4}", m_firmware );
			}
		}

		public string Status
		{
			get
			{
				return string.Format( "0x{0:X4}", m_status );
			}
		}

		public long CommStatus
		{
			get
			{
				return m_comm_status;
			}
		}

		public string CommStatusString
		{
			get
			{
				return string.Format( "0x{0:X4}", m_comm_status );
			}
		}

		public ArrayList HWDetails
		{
			get
			{
				return m_hw_details;
			}
		}

		/// <summary>
		/// Stores the scan values, then maps the full type code, including bit 15, to a DeviceType.
		/// specific_1 and specific_2 are read only by the detail builders; driver is used only for
		/// MXIO, where it must be usable because registers are read here.
		/// </summary>
		public DetectedDevice( ModbusUpdateDriver driver, byte station_address, long type, long firmware, long status, long comm_status, long specific_1, long specific_2 )
		{
			m_device_type = DeviceType.Unknown;

			m_firmware = firmware;
			m_status = status;
			m_comm_status = comm_status;
			m_station_address = station_address;
			m_hw_details = null;
			// Computed before the switch and independent of it, so a flagged code with no matching
			// case still yields Unknown with m_IsRType true.
			m_IsRType = ( type & 0x8000 ) == 0x8000;

			// Only the 0x8xxx codes listed as extra cases map to a type; for example 0x8020 is not
			// listed and falls through to Unknown.
			switch ( type )
			{
				case 0x20:
					m_device_type = DeviceType.M200;
					break;

				case 0x21:
				case 0x8021:
					m_device_type = DeviceType.M210;
					break;

				case 0x30:
					m_device_type = DeviceType.M300;
					break;

				case 0x33:
				case 0x8033:
					m_device_type = DeviceType.M312;
					break;

				case 0x34:
				case 0x8034:
					m_device_type = DeviceType.M313;
					break;

				case 0x32:
				case 0x8032:
					m_device_type = DeviceType.M320;
					break;

				case 0x40:
					m_device_type = DeviceType.M4XX;
					break;

				case 0x42:
				case 0x8042:
					m_device_type = DeviceType.M420;
					break;

				case 0x43:
				case 0x8043:
					m_device_type = DeviceType.M430;
					break;

				case 0x50:
					m_device_type = DeviceType.M500;
					m_hw_details = CreateM500HWDetails( specific_1, specific_2 );
					break;

				case 0x55:
					m_device_type = DeviceType.M550;
					m_hw_details = CreateM550HWDetails( specific_1, specific_2 );
					break;

				case 0x56:
				case 0x8056:
					m_device_type = DeviceType.M560;
					m_hw_details = CreateM560HWDetails( specific_1, specific_2 );
					break;

				case 0x58:
					m_device_type = DeviceType.M580;
					m_hw_details = CreateM580HWDetails( specific_1, specific_2 );
					break;

				case 0x54:
					m_device_type = DeviceType.M504;
					m_hw_details = CreateM504HWDetails( specific_1, specific_2 );
					break;

				case 0x61:
				case 0x8061:
					m_device_type = DeviceType.M610;
					m_hw_details = CreateM610HWDetails( specific_1, specific_2 );
					break;

				case 0x62:
					m_device_type = DeviceType.M620;
					m_hw_details = CreateM620HWDetails( specific_1, specific_2 );
					break;

				case 0x70:
					m_device_type = DeviceType.M700;
					break;

				case 0x71:
				case 0x8071:
					m_device_type = DeviceType.M710;
					break;

				case 0x91:
					m_device_type = DeviceType.PBUS;
					break;

				case 0x100:
					m_device_type = DeviceType.MCIO;
					m_hw_details = CreateMCIOHWDetails( specific_1, specific_2 );
					break;

				case 0x101:
				case 0x8101:
					m_device_type = DeviceType.MCIO2;
					m_hw_details = CreateMCIO2HWDetails( specific_1, specific_2 );
					break;

				case 0x103:
				case 0x8103:
					m_device_type = DeviceType.MXIO;
					// Unlike the other builders, this does not use specific_1/specific_2; it reads
					// its range words from the station itself.
					m_hw_details = CreateMXIOHWDetails( driver, station_address );
					break;

				case 0x102:
				case 0x8102:
					m_device_type = DeviceType.MMIO;
					m_hw_details = CreateMMIOHWDetails( specific_1, specific_2 );
					break;

				case 0x104:
					m_device_type = DeviceType.MLIO;
					m_hw_details = CreateMLIOHWDetails( specific_1, specific_2 );
					break;

				case 0x120:
					m_device_type = DeviceType.MA010;
					break;

				case 0x8105:
					m_device_type = DeviceType.R220;
					break;

				case 0x8106:
					m_device_type = DeviceType.R330;
					break;

				default:
					m_device_type = DeviceType.Unknown;
					break;
			}
		}


		/// <summary>
		/// Reads the MXIO range configuration from holding registers starting at 6 and reports 16
		/// analog inputs, eight per pair of range words, followed by 8 fixed 0..10 V analog
		/// outputs, 24 rows in all.
		/// </summary>
		private ArrayList CreateMXIOHWDetails( ModbusUpdateDriver driver, byte stationAddress )
		{
			ArrayList hw_details = new ArrayList();

			UpdaterItemsList check_vars = new UpdaterItemsList();
			ModbusHWAddress addr;
			Int64CommunicationVariable var;

			// Four read-only Int64 variables named "Range 0".."Range 3" are created, one per start
			// register 6..9.
			for ( int i = 0; i < 4; i++ )
			{
				addr = new ModbusHWAddress();
				addr.AnalogType = AnalogType.Unknown;
				addr.BigEndian = false;
				addr.StationNumber = stationAddress;
				addr.ReadFunctionCode = FunctionCode.ReadHoldingRegisters;
				addr.ReadStartingAddress = 6 + i;
				// Quantity shrinks as the start address grows (4,3,2,1), so every read ends at
				// register 9.
				addr.ReadQuantityInputs = 4 - i;

				var = new Int64CommunicationVariable( "Range " + i.ToString(), "", ValueAccess.ReadOnly, 0, System.Guid.Empty );
				var.CommunicationParameters = addr;

				check_vars.Add( new UpdaterItem( var ) );
			}

			// The items must be registered with the driver before UpdateItem can read them.
			driver.RegisterData( check_vars );

			driver.UpdateItem( check_vars[ 0 ] );

			RuntimeValueAttributes state;

			// Each value passed to ExtractRanges contributes only its low 16 bits, giving four
			// 4-bit range codes.
			long value1 = check_vars[ 0 ].CommVariable.GetInt64( ValueSelection.Last, out state, ValueTransformation.None );
			long value2 = check_vars[ 1 ].CommVariable.GetInt64( ValueSelection.Last, out state, ValueTransformation.None );
			// Variables 0 and 1 fill AI 1..8; variables 2 and 3 below fill AI 9..16.
			byte[] ranges1 = ExtractRanges( value1, value2 );

			value1 = check_vars[ 2 ].CommVariable.GetInt64( ValueSelection.Last, out state, ValueTransformation.None );
			value2 = check_vars[ 3 ].CommVariable.GetInt64( ValueSelection.Last, out state, ValueTransformation.None );
			byte[] ranges2 = ExtractRanges( value1, value2 );

			// Joins the two eight-entry arrays into one 16-entry array, in order.
			byte[] ranges = new byte[ ranges1.Length + ranges2.Length ];
			ranges1.CopyTo( ranges, 0 );
			ranges2.CopyTo( ranges, ranges1.Length );

			for ( int i = 0; i < ranges.Length; i++ )
			{
				// Labels are 1-based, so ranges[0] becomes "AI 1".
				hw_details.Add( new HWDetail( "AI " + ( i + 1 ), GetMXIORangeDescription( ranges[ i ] ), GetMXIORangeExample( ranges[ i ] ) ) );
			}

			// Output rows are fixed text and are not read from the device.
			for ( int i = 0; i < 8; i++ )
				hw_details.Add( new HWDetail( "AO " + ( i + 1 ), "0..10 V", "Voltage 0 - 10 Volts" ) );

			return hw_details;
		}

		/// <summary>
		/// Usage example for an MXIO range code 1..5; any other code yields "???".
		/// </summary>
		private string GetMXIORangeExample( byte range )
		{
			switch ( range )
			{
				case 1:
					return "Pt1000 thermometers";
				case 2:
					return "General voltage input";
				case 3:
					return "Resistance thermometer (Ni1000, Pt1000, Pt500)";
				case 4:
					return "General current input";
				case 5:
					return "Resistance thermometer - high temperatures (Ni1000, Pt1000)";
			}

			return "???";
		}

		/// <summary>
		/// Range text for an MXIO range code, matching GetMXIORangeExample code for code; unknown
		/// codes give "???".
		/// </summary>
		private string GetMXIORangeDescription( byte range )
		{
			switch ( range )
			{
				case 1:
					return "Pt1000 (-50 °C.. +150 °C)";
				case 2:
					return "0..10 V";
				case 3:
					return "0..1600 Ohm";
				case 4:
					return "0..20 mA";
				case 5:
					return "0..5000 Ohm";
			}

			return "???";
		}


		/// <summary>
		/// Uses only the first four codes, those from specific_1, labelled as outputs AO 1..4.
		/// </summary>
		private ArrayList CreateM620HWDetails( long specific_1, long specific_2 )
		{
			ArrayList hw_details = new ArrayList();

			byte[] ranges = ExtractRanges( specific_1, specific_2 );

			for ( int i = 0; i < 4; i++ )
			{
				hw_details.Add( new HWDetail( "AO " + ( i + 1 ), GetM620RangeDescription( ranges[ i ] ), GetM620RangeExample( ranges[ i ] ) ) );
			}

			return hw_details;
		}

		/// <summary>
		/// Only code 9 is known for M620; every other code shows "???".
		/// </summary>
		private string GetM620RangeDescription( byte range )
		{
			switch ( range )
			{
				case 9:
					return "4..20 mA";
			}

			return "???";
		}

		private string GetM620RangeExample( byte range )
		{
			switch ( range )
			{
				case 9:
					return "General current output";
			}

			return "???";
		}


		/// <summary>
		/// Eight output rows, so both specific_1 and specific_2 are used, with labels AO 1..8.
		/// </summary>
		private ArrayList CreateM610HWDetails( long specific_1, long specific_2 )
		{
			ArrayList hw_details = new ArrayList();

			byte[] ranges = ExtractRanges( specific_1, specific_2 );

			for ( int i = 0; i < 8; i++ )
			{
				hw_details.Add( new HWDetail( "AO " + ( i + 1 ), GetM610RangeDescription( ranges[ i ] ), GetM610RangeExample( ranges[ i ] ) ) );
			}

			return hw_details;
		}

		/// <summary>
		/// Only code 2 is known for M610; every other code shows "???".
		/// </summary>
		private string GetM610RangeExample( byte range )
		{
			switch ( range )
			{
				case 2:
					return "General voltage output";
			}

			return "???";
		}

		private string GetM610RangeDescription( byte range )
		{
			switch ( range )
			{
				case 2:
					return "0..10 V";
			}

			return "???";
		}


		/// <summary>
		/// Eight input rows from both range words; shares its lookup tables with M504.
		/// </summary>
		private ArrayList CreateM500HWDetails( long specific_1, long specific_2 )
		{
			ArrayList hw_details = new ArrayList();

			byte[] ranges = ExtractRanges( specific_1, specific_2 );

			for ( int i = 0; i < 8; i++ )
			{
				hw_details.Add( new HWDetail( "AI " + ( i + 1 ), GetM500_M504_RangeDescription( ranges[ i ] ), GetM500_504_RangeExample( ranges[ i ] ) ) );
			}

			return hw_details;
		}

		/// <summary>
		/// Same tables as M500 but with only four inputs, so specific_2 is ignored.
		/// </summary>
		private ArrayList CreateM504HWDetails( long specific_1, long specific_2 )
		{
			ArrayList hw_details = new ArrayList();

			byte[] ranges = ExtractRanges( specific_1, specific_2 );

			for ( int i = 0; i < 4; i++ )
			{
				hw_details.Add( new HWDetail( "AI " + ( i + 1 ), GetM500_M504_RangeDescription( ranges[ i ] ), GetM500_504_RangeExample( ranges[ i ] ) ) );
			}

			return hw_details;
		}

		/// <summary>
		/// Codes 10..15 are known; 15 is a current range that relies on an external 125 Ohm shunt,
		/// and any other code shows "???".
		/// </summary>
		private string GetM500_M504_RangeDescription( byte range )
		{
			switch ( range )
			{
				case 10:
					return "-10 V..+10 V";
				case 11:
					return "-5 V..+5 V";
				case 12:
					return "-1 V..+1 V";
				case 13:
					return "-0.5 V..+0.5 V";
				case 14:
					return "-0.15 V..+0.15 V";

				case 15:
					return "-20 mA..+20 mA (add 125 Ohm in parallel)";
			}

			return "???";
		}

		/// <summary>
		/// All voltage codes 10..14 share one example text.
		/// </summary>
		private string GetM500_504_RangeExample( byte range )
		{
			switch ( range )
			{
				case 10:
				case 11:
				case 12:
				case 13:
				case 14:
					return "General voltage input";

				case 15:
					return "General current input";
			}

			return "???";
		}

		/// <summary>
		/// Four inputs from specific_1 only; the description text itself notes that some ranges
		/// apply only to AI 1 and AI 2.
		/// </summary>
		private ArrayList CreateMMIOHWDetails( long specific_1, long specific_2 )
		{
			ArrayList hw_details = new ArrayList();

			byte[] ranges = ExtractRanges( specific_1, specific_2 );

			for ( int i = 0; i < 4; i++ )
			{
				hw_details.Add( new HWDetail( "AI " + ( i + 1 ), GetMMIORangeDescription( ranges[ i ] ), GetMMIORangeExample( ranges[ i ] ) ) );
			}

			return hw_details;
		}

		private string GetMMIORangeDescription( byte range )
		{
			switch ( range )
			{
				case 1:
					return "Dot use under AlvoTix! (direct Pt1000 measurement)";
				case 2:
					return "0 V..10 V (only AI 1, AI 2)";
				case 3:
					return "0 Ohm..1600 Ohm";
				case 4:
					return "0 mA..20mA (add 125 Ohm in parallel) (only AI 1, AI 2)";
				case 5:
					return "0 Ohm..5000 Ohm";
			}

			return "???";
		}

		/// <summary>
		/// Codes 3 and 5 share one example text; unknown codes give "???".
		/// </summary>
		private string GetMMIORangeExample( byte range )
		{
			switch ( range )
			{
				case 1:
					return "Direct measurement of Pt1000";
				case 2:
					return "General voltage input";
				case 3:
				case 5:
					return "Temperature measurement - Pt1000, Ni1000";
				case 4:
					return "General current input";
			}

			return "???";
		}
		/// <summary>
		/// Four inputs from specific_1 only.
		/// </summary>
		private ArrayList CreateMLIOHWDetails( long specific_1, long specific_2 )
		{
			ArrayList hw_details = new ArrayList();

			byte[] ranges = ExtractRanges( specific_1, specific_2 );

			for ( int i = 0; i < 4; i++ )
			{
				hw_details.Add( new HWDetail( "AI " + ( i + 1 ), GetMLIORangeDescription( ranges[ i ] ), GetMLIORangeExample( ranges[ i ] ) ) );
			}

			return hw_details;
		}
		/// <summary>
		/// Codes 2, 3 and 5 are known; codes 1 and 4, which other tables in this class use, show
		/// "???" here.
		/// </summary>
		private string GetMLIORangeDescription( byte range )
		{
			switch ( range )
			{
				case 2:
					return "0 V..10 V";
				case 3:
					return "0 Ohm..1600 Ohm";
				case 5:
					return "0 Ohm..5000 Ohm";
			}

			return "???";
		}

		private string GetMLIORangeExample( byte range )
		{
			switch ( range )
			{
				case 2:
					return "General voltage input";
				case 3:
					return "Temperature measurement - Pt1000, Ni1000";
				case 5:
					return "Resistance thermometer";
			}

			return "???";
		}

		/// <summary>
		/// Eight input rows from both range words, followed by five fixed 0..10 V output rows, 13
		/// in all.
		/// </summary>
		private ArrayList CreateMCIOHWDetails( long specific_1, long specific_2 )
		{
			ArrayList hw_details = new ArrayList();

			byte[] ranges = ExtractRanges( specific_1, specific_2 );

			for ( int i = 0; i < 8; i++ )
			{
				hw_details.Add( new HWDetail( "AI " + ( i + 1 ), GetMCIORangeDescription( ranges[ i ] ), GetMCIORangeExample( ranges[ i ] ) ) );
			}

			for ( int i = 0; i < 5; i++ )
				hw_details.Add( new HWDetail( "AO " + ( i + 1 ), "0..10 V", "Voltage 0 - 10 Volts" ) );

			return hw_details;
		}


		/// <summary>
		/// Same layout as MCIO but with six fixed output rows, 14 in all, and the MCIO2 lookup
		/// tables.
		/// </summary>
		private ArrayList CreateMCIO2HWDetails( long specific_1, long specific_2 )
		{
			ArrayList hw_details = new ArrayList();

			byte[] ranges = ExtractRanges( specific_1, specific_2 );

			for ( int i = 0; i < 8; i++ )
			{
				hw_details.Add( new HWDetail( "AI " + ( i + 1 ), GetMCIO2RangeDescription( ranges[ i ] ), GetMCIO2RangeExample( ranges[ i ] ) ) );
			}

			for ( int i = 0; i < 6; i++ )
				hw_details.Add( new HWDetail( "AO " + ( i + 1 ), "0..10 V", "Voltage 0 - 10 Volts" ) );

			return hw_details;
		}


		/// <summary>
		/// Unpacks four 4-bit codes from bits 0..15 of each word, lowest nibble first; higher bits
		/// are ignored. Example: specific_1 = 0x4321 gives ranges[0..3] = 1,2,3,4. The result
		/// always has eight entries, so callers reading four use only specific_1.
		/// </summary>
		private static byte[] ExtractRanges( long specific_1, long specific_2 )
		{
			byte[] ranges = new byte[ 8 ];

			ranges[ 0 ] = ( byte ) ( ( specific_1 >> 0 ) & 0xF );
			ranges[ 1 ] = ( byte ) ( ( specific_1 >> 4 ) & 0xF );
			ranges[ 2 ] = ( byte ) ( ( specific_1 >> 8 ) & 0xF );
			ranges[ 3 ] = ( byte ) ( ( specific_1 >> 12 ) & 0xF );

			ranges[ 4 ] = ( byte ) ( ( specific_2 >> 0 ) & 0xF );
			ranges[ 5 ] = ( byte ) ( ( specific_2 >> 4 ) & 0xF );
			ranges[ 6 ] = ( byte ) ( ( specific_2 >> 8 ) & 0xF );
			ranges[ 7 ] = ( byte ) ( ( specific_2 >> 12 ) & 0xF );

			return ranges;
		}

		/// <summary>
		/// MCIO uses code 0 for current input; unknown codes give "???".
		/// </summary>
		private string GetMCIORangeDescription( byte range )
		{
			switch ( range )
			{
				case 0:
					return "0..20 mA (add 125 Ohm in parallel)";
				case 1:
					return "20..200 Ohm";
				case 2:
					return "0..10 V";
				case 3:
					return "20..1600 Ohm";
				case 4:
					return "20..5000 Ohm";
			}

			return "???";
		}

		private string GetMCIORangeExample( byte range )
		{
			switch ( range )
			{
				case 0:
					return "General current input";
				case 1:
					return "Resistance thermometers (Pt100)";
				case 2:
					return "General voltage input";
				case 3:
					return "Resistance thermometer (Ni1000, Pt1000, Pt500)";
				case 4:
					return "Resistance thermometer - high temperatures (Ni1000, Pt1000)";
			}

			return "???";
		}

		/// <summary>
		/// Known codes 1..5; code 0 and higher codes give "???".
		/// </summary>
		private string GetMCIO2RangeDescription( byte range )
		{
			switch ( range )
			{
				case 1:
					return "-50..150 °C (Pt1000)";
				case 2:
					return "0..10 V";
				case 3:
					return "0..1600 Ohm";
				case 4:
					return "0..20 mA";
				case 5:
					return "0..5000 Ohm";
			}

			return "???";
		}

		private string GetMCIO2RangeExample( byte range )
		{
			switch ( range )
			{
				case 1:
					return "Pt1000 temperature measurement";
				case 2:
					return "General voltage input";
				case 3:
					return "Resistance thermometer (Ni1000, Pt1000, Pt500, Pt100)";
				case 4:
					return "General current input";
				case 5:
					return "Resistance thermometer - high temperatures (Ni1000, Pt1000)";
			}

			return "???";
		}


		/// <summary>
		/// Eight input rows; M550 knows only range code 0.
		/// </summary>
		private ArrayList CreateM550HWDetails( long specific_1, long specific_2 )
		{
			ArrayList hw_details = new ArrayList();

			byte[] ranges = ExtractRanges( specific_1, specific_2 );

			for ( int i = 0; i < 8; i++ )
			{
				hw_details.Add( new HWDetail( "AI " + ( i + 1 ), GetM550RangeDescription( ranges[ i ] ), GetM550RangeExample( ranges[ i ] ) ) );
			}

			return hw_details;
		}

		/// <summary>
		/// Eight input rows using the M560 tables, codes 1..5.
		/// </summary>
		private ArrayList CreateM560HWDetails( long specific_1, long specific_2 )
		{
			ArrayList hw_details = new ArrayList();

			byte[] ranges = ExtractRanges( specific_1, specific_2 );

			for ( int i = 0; i < 8; i++ )
			{
				hw_details.Add( new HWDetail( "AI " + ( i + 1 ), GetM560RangeDescription( ranges[ i ] ), GetM560RangeExample( ranges[ i ] ) ) );
			}

			return hw_details;
		}

		/// <summary>
		/// Eight input rows using the M580 tables, which know only code 0.
		/// </summary>
		private ArrayList CreateM580HWDetails( long specific_1, long specific_2 )
		{
			ArrayList hw_details = new ArrayList();

			byte[] ranges = ExtractRanges( specific_1, specific_2 );

			for ( int i = 0; i < 8; i++ )
			{
				hw_details.Add( new HWDetail( "AI " + ( i + 1 ), GetM580RangeDescription( ranges[ i ] ), GetM580RangeExample( ranges[ i ] ) ) );
			}

			return hw_details;
		}

		private string GetM550RangeDescription( byte range )
		{
			switch ( range )
			{
				case 0:
					return "0..1600 Ohm";
			}

			return "???";
		}

		private string GetM550RangeExample( byte range )
		{
			switch ( range )
			{
				case 0:
					return "Resistance thermometer (Ni1000, Pt1000, Pt100, Pt500)";
			}

			return "???";
		}


		private string GetM560RangeDescription( byte range )
		{
			switch ( range )
			{
				case 1:
					return "Pt1000 (-50..+150 °C)";
				case 2:
					return "0..10 V";
				case 3:
					return "0..1600 Ohm";
				case 4:
					return "0..20 mA";
				case 5:
					return "0..5000 Ohm";
			}

			return "???";
		}

		private string GetM560RangeExample( byte range )
		{
			switch ( range )
			{
				case 1:
					return "Temperature measurement";
				case 2:
					return "Generic 0..10V";
				case 3:
					return "Temperature measurement (Ni1000, Pt100, Pt500)";
				case 4:
					return "Generic 0..20mA";
				case 5:
					return "Temperature measurement (Staefa T1)";
			}

			return "???";
		}


		/// <summary>
		/// Only code 0 is known; every other code shows "???".
		/// </summary>
		private string GetM580RangeDescription( byte range )
		{
			switch ( range )
			{
				case 0:
					return "-50..50 A";
			}

			return "???";
		}

		private string GetM580RangeExample( byte range )
		{
			switch ( range )
			{
				case 0:
					return "Current measurement";
			}

			return "???";
		}
	}
}
