/*
 * Turns M-Bus value information bytes into a classification and a linear conversion to a base
 * unit. Each VIFUnitRecord covers a group of codes: the bits above ExponentShift must equal
 * UnitMask, and the bits below it form an exponent that is added to ExponentOffset.
 * GetBaseUnitTransformation picks the primary table, a secondary table or the cumulative-time
 * rule. It then applies one extension byte to produce a factor k and an offset q. Parse only sets
 * VIF_Type from the first byte.
 */
using System;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.MBus
{
	internal class VIFUnitRecord
	{
		private byte m_UnitMask;
		private byte m_ExponentShift;
		private sbyte m_ExponentOffset;
		private string m_Description;
		private string m_Unit;

		public byte UnitMask
		{
			get{ return m_UnitMask; }
			set{ m_UnitMask = value; }
		}

		public byte ExponentShift
		{
			get{ return m_ExponentShift; }
			set { m_ExponentShift = value; }
		}

		public sbyte ExponentOffset
		{
			get { return m_ExponentOffset; }
			set { m_ExponentOffset = value; }
		}

		public string Description
		{
			get { return m_Description; }
			set { m_Description = value; }
		}

		public string Unit
		{
			get { return m_Unit; }
			set { m_Unit = value; }
		}


		public VIFUnitRecord(byte unitMask, byte exponentShift, sbyte exponentOffset, string description, string unit)
		{
			m_UnitMask = unitMask;
			m_ExponentShift = exponentShift;
			m_ExponentOffset = exponentOffset;
			m_Description = description;
			m_UnitMask = unitMask;
			m_Unit = unit;
		}

	}

	public class VIFParser
	{
		#region VIF Unit tables

		/// <summary>
		/// Searched in order, and the first matching record wins. For example, VIF 0x13 gives 0x13
		/// &gt;&gt; 3 = 2, the m3 record, exponent 3 and k = 10^(3 - 6) = 0.001. VIF 0x5A gives
		/// 0x5A &gt;&gt; 2 = 22, flow temperature, exponent 2 and k = 10^(2 - 3) = 0.1.
		/// </summary>
		static private VIFUnitRecord[] m_Primary_VIF_Table = new VIFUnitRecord[] { new VIFUnitRecord(0, 3, -3, "Energy", "Wh"), 
                                                                               new VIFUnitRecord(1, 3, 0, "Energy", "J"),
                                                                               new VIFUnitRecord(2, 3, -6, "Volume", "m3"),
                                                                               new VIFUnitRecord(3, 3, -3, "Mass", "kg"),
                                                                               new VIFUnitRecord(5, 3, -3, "Power", "W"),
                                                                               new VIFUnitRecord(6, 3, +0, "Power", "J/h"),
                                                                               new VIFUnitRecord(7, 3, -6, "Volume Flow", "m3/h"),
                                                                               new VIFUnitRecord(8, 3, -7, "Volume Flow ext.", "m3/min"),
                                                                               new VIFUnitRecord(9, 3, -9, "Volume Flow ext.", "m3/s"),
                                                                               new VIFUnitRecord(10, 3, -3, "Mass flow", "kg/h"),
                                                                               new VIFUnitRecord(22, 2, -3, "Flow temperature", "°C"),
                                                                               new VIFUnitRecord(23, 2, -3, "Return temperature", "°C"),
                                                                               new VIFUnitRecord(24, 2, -3, "Temperature difference", "K"),
                                                                               new VIFUnitRecord(25, 2, -3, "External temperature", "°C"),
                                                                               new VIFUnitRecord(26, 2, -3, "Pressure", "bar")
        };

		public VIF_Type VIF_Type
		{
			get { return m_VIF_Type; }
		}

		private VIF_Type m_VIF_Type;



		/// <summary>
		/// Matched against the byte after 0xFD; a code with no record gives k = 1.
		/// </summary>
		static private VIFUnitRecord[] m_Secondary_FD_VIF_Table = new VIFUnitRecord[] { 
                                                                                        new VIFUnitRecord(0, 2, -3, "Credit in local currency unit", "LCUn"),
                                                                                        new VIFUnitRecord(1, 2, -3, "Debit in local currency unit", "LCUn"),
                                                                                        new VIFUnitRecord(4, 4, -9, "Volts", "V"),
                                                                                        new VIFUnitRecord(5, 4, -12, "Ampers", "A")
                                                                                      }; 
		/// <summary>
		/// Matched against the byte after 0xFB, in order. For example, 0x01 &gt;&gt; 1 = 0 matches
		/// the MWh record with exponent 1, giving k = 10^(1 - 1) = 1.
		/// </summary>
		static private VIFUnitRecord[] m_Secondary_FB_VIF_Table = new VIFUnitRecord[] { 
                                                                                        new VIFUnitRecord(0, 1, -1, "Energy", "MWh"),
                                                                                        new VIFUnitRecord(4, 1, -1, "Energy", "GJ"),
                                                                                        new VIFUnitRecord(8, 1,  2, "Volume", "m3"),
                                                                                        new VIFUnitRecord(12, 1, 2, "Mass", "t"),
                                                                                        new VIFUnitRecord(20, 1, -1, "Power", "MW"),
                                                                                        new VIFUnitRecord(24, 1, -1, "Power", "GJ/h"),
                                                                                        new VIFUnitRecord(22, 2, -3 , "Flow temperature", "°F"),
                                                                                        new VIFUnitRecord(23, 2, -3, "Return temperature", "°F"),
                                                                                        new VIFUnitRecord(24, 2, -3, "Temperature difference", "°F"),
                                                                                        new VIFUnitRecord(25, 2, -3, "External temperature", "°F"),
                                                                                        new VIFUnitRecord(28, 2, -3, "Cold/Warm temperature limit", "°F"),
                                                                                        new VIFUnitRecord(29, 2, -3, "Cold/Warm temperature limit", "°C"),
                                                                                        new VIFUnitRecord(15, 3, -3, "Cumulative count max power", "W")
                                                                                    }; 
		#endregion
		/// <summary>
		/// The 0xFB test must come before the primary test. 0xFB &amp; 0x7F is 0x7B, which is below
		/// 0x7C and would otherwise count as Primary. 0x7C, 0x7D and 0xFC end up as Unknown.
		/// </summary>
		private void Parse(byte[] VIF) 
		{

			// only first VIF parsed..
			if(VIF[0] == 0x7E || VIF[0] ==  0xFE) 
				m_VIF_Type = VIF_Type.Any;
			else if(VIF[0] == 0x7F || VIF[0] == 0xFF) 
				m_VIF_Type = VIF_Type.ManufacturerSpecific;
			else if(VIF[0] == 0xFD)
				m_VIF_Type = VIF_Type.SecondaryFD;
			else if(VIF[0] == 0xFB)
				m_VIF_Type = VIF_Type.SecondaryFB;
			else if ((VIF[0] & 0x7F) < 0x7C)
				m_VIF_Type = VIF_Type.Primary;
			else
				m_VIF_Type = VIF_Type.Unknown;

		}

		/// <summary>
		/// k defaults to 1 and q to 0. If the first byte is 0xFB or 0xFD, k comes from the matching
		/// secondary table using the second byte, and an extension byte is looked for at index 2.
		/// Otherwise the first byte is used, and the extension is at index 1. Only one extension
		/// byte is considered. The array must be long enough for these indexes, which the 11-byte
		/// arrays from MBusMetadata are.
		/// </summary>
		public static void GetBaseUnitTransformation(out double k, out double q, byte[] VIF)
		{
			k = 1;
			q = 0;
			int offset = -1;

			if(VIF[0] == 0xFB) 
			{
				k = GetKFromTable(m_Secondary_FB_VIF_Table, VIF[1]);

				if((VIF[1] & 0x80) == 0x80)
				{
					offset = 2;
				}
			}
			else if(VIF[0] == 0xFD)
			{
				k = GetKFromTable(m_Secondary_FD_VIF_Table, VIF[1]);

				if((VIF[1] & 0x80) == 0x80)
				{
					offset = 2;
				}
			}
			else
			{
				// Codes 8 and 9 are first bytes 0x20-0x27, with bit 7 ignored; they are treated as
				// time units rather than looked up in the table.
				byte code = (byte)((VIF[0] & 0x7F) >> 2);

				if(code == 8 || code == 9)
				{
					k = GetKForCumulativeTime(VIF[0]);
				}
				else
				{
					k = GetKFromTable(m_Primary_VIF_Table, VIF[0]);
				}

				if((VIF[0] & 0x80) == 0x80)
				{
					offset = 1;
				}
			}

			// The first two masks ignore bit 7, so 0xF2 acts like 0x72. The 0x78-0x7B branch
			// leaves k as it is and sets q to k times the offset, so q is in the base unit. For
			// example, VIF 0x13 (k = 0.001) with extension 0x79 gives q = 0.001 * 10^-2 = 0.00001.
			if(offset != -1)
			{
				// A VIFE of 0x70-0x77 scales k by 10^(n-6). For example, 0x72 multiplies k by
				// 10^-4.
				if((VIF[offset] & 0x78) == 0x70)
				{
					k = k * Math.Pow(10, (VIF[offset] & 0x07) - 6);
				}
				else if((VIF[offset] & 0x7C) == 0x78)
				{
					// A VIFE of 0x78-0x7B adds 10^(n-3) in the unit of the VIF.
					q = k * Math.Pow(10, (VIF[offset] & 0x03) - 3);
				}
				else if(VIF[offset] == 0x7D)
				{
					// Unlike the masked tests, this one needs the exact byte 0x7D, so 0xFD does
					// not match.
					k = k * 1000;
				}
			}

		}

		/// <summary>
		/// Returns 10^(exponent + ExponentOffset) for the first record whose UnitMask equals the
		/// byte's low seven bits shifted right by ExponentShift. The exponent is the byte's low
		/// ExponentShift bits. Returns 1 when no record matches.
		/// </summary>
		private static double GetKFromTable(VIFUnitRecord[] unitRecordTable, byte vif)
		{
			for(int i = 0; i < unitRecordTable.Length; i++)
			{
				byte code = (byte)((vif & 0x7F) >> unitRecordTable[i].ExponentShift);

				if(code == unitRecordTable[i].UnitMask)
				{
					int exponent = ((1 << unitRecordTable[i].ExponentShift) - 1) & vif;

					double R = Math.Pow(10, exponent + unitRecordTable[i].ExponentOffset);

					return R;
				}
			}

			return 1;
		}

		/// <summary>
		/// Maps the low two bits to seconds per unit; for example, 0x22 gives 3600.
		/// </summary>
		private static double GetKForCumulativeTime(byte vif)
		{
			int unit = vif & 0x03;

			switch(unit)
			{
				case 0x00: // second
					return 1;
				case 0x01: // minutes
					return 60;
				case 0x02: // hour
					return 3600;
				case 0x03: // day
					return 3600 * 24;
			}

			return 1;
		}
	}
}
