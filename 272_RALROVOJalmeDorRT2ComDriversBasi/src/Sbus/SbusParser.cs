/*
 * Builds and checks Sbus telegrams for serial and UDP transports. It computes expected reply
 * lengths, writes read and write request frames, adds DATA-mode framing with 0xB5/0xC5 escaping,
 * appends CRCs, and unescapes and verifies DATA replies. Requests are built by BuildReadTelegram
 * or BuildWriteTelegram and finished by CalcCrc, while BuilSerialReadTelegram and
 * CreateDataModeTelegram add DATA framing and BuilUdpHeader writes the UDP prefix. Write telegrams
 * also encode TPG week schedules by normalizing, splitting at midnight, reducing and packing
 * transition times. The float helpers share two static scratch buffers.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;
using RALROVO.JalmeDor.RT2Com.Shared;
using RALROVO.Core.Persistence;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.Sbus
{
	internal static class SbusParser
	{
		/// <summary>
		/// DATA mode adds 2 bytes and UDP adds a 9-byte header (6 + 3), then the payload is added
		/// by element kind. For 20 bits in DATA mode over UDP: 2 + 9 + 2 + 1 + (20 - 1) / 8 = 16.
		/// </summary>
		public static Int32 GetExpectedLengthForRead(SbusReadGroup readGroup, DriverMode mode, SbusTransport transport)
		{
			var address = readGroup.Address;
			Int32 expectedReadLen = 0;

			if (mode == DriverMode.Data)
			{
				expectedReadLen += 2;
			}

			if (transport == SbusTransport.UDP)
			{
				expectedReadLen += 6 + 3;
			}

			if (readGroup.IsTpgGroup())
			{
				// A TPG group replies with 4 bytes per transition of its first element, so a
				// four-transitions-per-day group adds 2 + 4 * 28 = 114 bytes.
				return expectedReadLen + 2 + 4 * readGroup.GetElement(0).Address.GetTpgElementsCount();
			}
			else if (address.IsBitElement())
			{
				// Bits are packed eight per byte with rounding up: 8 bits take 1 byte and 9 bits
				// take 2.
				return expectedReadLen + 2 + 1 + (address.ElementCount - 1) / 8;
			}
			else if (address.ElementType == ElementType.K)
			{
				// Type K replies are a fixed 10 bytes whatever ElementCount is.
				return expectedReadLen + 10;
			}
			else
			{
				// Other types take 4 bytes per element, so 3 elements add 2 + 12 = 14.
				return expectedReadLen + 2 + address.ElementCount * 4;
			}
		}

		/// <summary>
		/// Write replies are 1 byte in every mode except DATA, which uses 4, plus 9 for the UDP
		/// header. DATA over UDP gives 13.
		/// </summary>
		public static Int32 GetExpectedLengthForWrite(DriverMode mode, SbusTransport transport)
		{
			var result = 1;
			if (mode == DriverMode.Data)
			{
				result = 4;
			}

			if (transport == SbusTransport.UDP)
			{
				result += 6 + 3;
			}

			return result;
		}

		/// <summary>
		/// In DATA mode the raw telegram is built in tmpBuffer and then copied, escaped, behind the
		/// 0xB5 0x00 prefix in buffer. The returned length therefore counts the prefix and any
		/// escape bytes. In other modes it is built in buffer directly.
		/// </summary>
		public static Int32 BuilSerialReadTelegram(Byte[] buffer, Byte[] tmpBuffer, SbusDevice device, SbusReadGroup readGroup, DriverMode driverMode)
		{
			if (driverMode == DriverMode.Data)
			{
				var bytesCount = BuildReadTelegram(tmpBuffer, 0, device, readGroup);
				bytesCount = CreateDataModeTelegram(tmpBuffer, buffer, 0, bytesCount - 1);
				return bytesCount;
			}
			else
			{
				return BuildReadTelegram(buffer, 0, device, readGroup);
			}
		}

		/// <summary>
		/// Writes the 9-byte UDP header: the big-endian 32-bit request length plus 2, two fixed
		/// bytes, the big-endian sequence id and a trailing zero. A 7-byte request is stored as 00
		/// 00 00 09.
		/// </summary>
		public static void BuilUdpHeader(Byte[] buffer, UInt16 sequenceId, Int32 requestLength)
		{
			// A) udp konvertor undokumentuje, ze sekvencni cislo pro ostatni odesilane pakety ma zustat stejne. Pokud to
			//    budu cislo zvysovat, tak se soket zabouha.
			// B) Pri testech se mi casto stane, ze prvni UDP prikaz po opetovnem nahozeni soketu je odmitnut.
			UInt32 udpTelegramLength = (UInt32)(requestLength + 2);
			buffer[0] = (Byte)((udpTelegramLength >> 24) & 0xFF);
			buffer[1] = (Byte)((udpTelegramLength >> 16) & 0xFF);
			buffer[2] = (Byte)((udpTelegramLength >> 8) & 0xFF);
			buffer[3] = (Byte)((udpTelegramLength) & 0xFF);

			buffer[4] = 0x01;
			buffer[5] = 0x00;
			buffer[6] = (Byte)((sequenceId >> 8) & 0xFF);
			buffer[7] = (Byte)((sequenceId) & 0xFF);
			buffer[8] = 0x00;
		}

		/// <summary>
		/// Checks the count against the address's limit, then writes the device address and type
		/// code. K telegrams stop after these 2 bytes; other types add count minus one and the
		/// big-endian element address. Count 10 at address 0x0123 writes 09 01 23, and the index
		/// after the last byte is returned.
		/// </summary>
		public static Int32 BuildReadTelegram(Byte[] buffer, Int32 offset, SbusDevice device, SbusReadGroup readGroup)
		{
			var address = readGroup.Address;
			if (address.ElementCount < 1 || address.ElementCount > readGroup.Address.GetElementCountLimit())
			{
				throw new ArgumentException("Limit for element " + address.ElementType.ToString() + " exceeded.");
			}

			buffer[offset] = device.Address;
			buffer[offset + 1] = SbusTelegramBase.ReadElementTypeCodes[(Int32)address.ElementType];
			if (address.ElementType != ElementType.K)
			{
				buffer[offset + 2] = (Byte)(address.ElementCount - 1);
				buffer[offset + 3] = (Byte)(((Int32)(address.ElementAddress & 0xFF00)) >> 8);
				buffer[offset + 4] = (Byte)(address.ElementAddress & 0xFF);
				return offset + 5;
			}
			else
			{
				return offset + 2;
			}
		}

		/// <summary>
		/// Source and destination share indexes, so the raw telegram must start at startIndex in
		/// source. The escaped copy begins two bytes later, behind the start bytes.
		/// </summary>
		public static Int32 CreateDataModeTelegram(Byte[] source, Byte[] destination, Int32 startIndex, Int32 stopIndexInclusive)
		{
			destination[startIndex] = 0xB5;
			destination[startIndex + 1] = 0;

			return SubstituteBytes(source, startIndex, stopIndexInclusive, startIndex + 2, destination);
		}

		/// <summary>
		/// Replaces 0xB5 with 0xC5 0x00 and 0xC5 with 0xC5 0x01, so destination needs room for up
		/// to twice the count, and returns the index after the last write. Source 10 B5 20 at
		/// offset 2 fills 2 to 5 and returns 6.
		/// </summary>
		public static Int32 SubstituteBytes(Byte[] sourceBuffer, Int32 startIndex, Int32 stopIndexInclusive, Int32 offset, Byte[] destination)
		{
			for (Int32 i = startIndex; i <= stopIndexInclusive; i++)
			{
				var current = sourceBuffer[i];
				if (current == 0xB5 || current == 0xC5)
				{
					destination[offset++] = 0xC5;
					destination[offset] = (current == 0xB5 ? (byte)0x00 : (byte)0x01);
				}
				else
				{
					destination[offset] = current;
				}
				offset++;
			}

			return offset;
		}

		public static Boolean CheckAndCompleteDataTelegram(Byte[] buffer, Int32 responseLength, Byte[] destination, Crc16Helper crcHelper, out Int32 lengthWithoutEscaping)
		{
			lengthWithoutEscaping = 0;

			// Only replies starting 0xB5 0x01 are accepted; anything else returns false with
			// lengthWithoutEscaping 0. The prefix bytes are copied into destination too.
			if (buffer[0] == 0xB5 && buffer[1] == 0x01)
			{
				for (Int32 i = 0; i < responseLength; i++)
				{
					var current = buffer[i];
					// An escape pair collapses into one byte: 0xC5 then 0x00 gives 0xB5, and 0xC5
					// then any other byte gives 0xC5, with the second byte skipped. A 0xC5 in the
					// last position is copied unchanged.
					if (current == 0xC5)
					{
						if (i + 1 < responseLength)
						{
							if (buffer[i + 1] == 0x0)
							{
								current = 0xB5;
							}
							else
							{
								current = 0xC5;
							}
						}
						i++;
					}

					destination[lengthWithoutEscaping++] = current;
				}

				// protoze je komunikace pomoci DATA telegramu,  tak poctu crc2 jako 2 kusy.
				var lengthOfCrc = 2;
				// Counts raw bytes at the end of the buffer to exclude from the CRC check. With no
				// 0xC5 at the checked positions the loop ends at 4 and the count is 3, and each
				// 0xC5 found adds one.
				for (Int32 x = 0; responseLength - lengthOfCrc >= 0 && x < 2; lengthOfCrc++, x++)
				{
					if (buffer[responseLength - lengthOfCrc] == 0xC5)
					{
						lengthOfCrc++;
					}
				}
				lengthOfCrc -= 1;

				// crc2 is read big-endian from the last two unescaped bytes, while the check is
				// run over the raw buffer.
				var crc2 = (UInt16)((destination[lengthWithoutEscaping - 2] << 8) | destination[lengthWithoutEscaping - 1]);
				return crcHelper.CrcCheck(buffer, 0, responseLength - lengthOfCrc, crc2);
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// In DATA mode the CRC is computed over bytes 0 to length-1 and its two bytes at length
		/// and length+1 are escaped in place from a copy, so the return is length + 2, 3 or 4.
		/// Parity mode returns length + 2; other modes write nothing and return 0.
		/// </summary>
		public static Int32 CalcCrc(Byte[] buffer, Int32 length, DriverMode mode, Crc16Helper crc)
		{
			if (mode == DriverMode.Data)
			{
				crc.CalcCrcAndWriteResultToTheBuffer(buffer, 0, length - 1);
				length = SubstituteBytes(new[] { buffer[length], buffer[length + 1] }, 0, 1, length, buffer);
				return length;
			}
			else if (mode == DriverMode.Parity)
			{
				crc.CalcCrcAndWriteResultToTheBuffer(buffer, 0, length - 1);
				return length + 2;
			}
			else
			{
				return 0;
			}
		}

		/// <summary>
		/// Writes device address, write type code and big-endian element address at +0, +1, +3 and
		/// +4. Byte +2 is set per type below. The return is the index after the payload, or 0 for
		/// unhandled types.
		/// </summary>
		public static Int32 BuildWriteTelegram(SbusWriteElement writeElement, SbusDevice device, Byte[] buffer, Object value, Int32 offset)
		{
			buffer[offset] = device.Address;
			var t = writeElement.TelegramBase;
			var ea = writeElement.ElementAddress;
			buffer[offset + 1] = SbusTelegramBase.WriteElementTypeCodes[(Int32)t.ElementType];
			buffer[offset + 3] = (Byte)((((Int32)t.ElementAddress) & 0xFF00) >> 8);
			buffer[offset + 4] = (Byte)(((Int32)t.ElementAddress) & 0xFF);

			if (ea.IsTpgElement())
			{
				// TPG writes carry 4 bytes per transition, and byte +2 holds that size plus one,
				// so 113 for four transitions per day.
				buffer[offset + 2] = (Byte)(4 * ea.GetTpgElementsCount() + 1);
				PrepareTpgData(ea.DataType, (BasicTpgValue)value, buffer, offset + 5);
				return offset + 5 + 4 * ea.GetTpgElementsCount();
			}
			else
			{
				switch (t.ElementType)
				{
					case ElementType.T:
					case ElementType.R:
						// T and R carry one 4-byte value at +5. Float32 uses the Saia float
						// layout, BasicDataType uses the parsing parameters, and any other data
						// type throws.
						buffer[offset + 2] = 5;
						switch (writeElement.ElementAddress.DataType)
						{
							case SbusDataType.BasicDataType:
								var valueOffset = offset + 5;
								ea.m_BinaryparsingParams.PlaceValueToBuffer(buffer, ref valueOffset, value);
								break;
							case SbusDataType.Float32:
								ea.m_BinaryparsingParams.PlaceSaiaFloat(value, buffer, offset + 5);
								break;
							default:
								throw new NotImplementedException("Unkown numeric format.");
						}
						
						return offset + 5 + 4;
					case ElementType.F:
						// Flags and outputs send a zero byte at +5, then a one-byte value at +6.
						buffer[offset + 2] = 3;
						buffer[offset + 5] = 0;
						var flagOffset = offset + 6;
						ea.m_BinaryparsingParams.PlaceValueToBuffer(buffer, ref flagOffset, value);
						return offset + 6 + 1;
					case ElementType.O:
						buffer[offset + 2] = 3;
						buffer[offset + 5] = 0;
						var outputOffset = offset + 6;
						ea.m_BinaryparsingParams.PlaceValueToBuffer(buffer, ref outputOffset, value);
						return offset + 6 + 1;
					case ElementType.K:
						// The clock is written as weekday at +3, with Sunday (DayOfWeek 0) sent as
						// 7, followed by two-digit year, month, day, hour, minute and second in
						// BCD. Month 12, for example, is stored as 0x12.
						DateTime now = Convert.ToDateTime(value);
						byte year = (byte)(now.Year % 100);

						buffer[offset + 2] = 0x00;
						buffer[offset + 3] = (Byte)now.DayOfWeek;
						if (buffer[offset + 3] == 0x00)
						{
							buffer[offset + 3] = 0x07;
						}

						buffer[offset + 4] = ParsingHelpers.ByteToBcd(year);
						buffer[offset + 5] = ParsingHelpers.ByteToBcd((Byte)now.Month);
						buffer[offset + 6] = ParsingHelpers.ByteToBcd((Byte)now.Day);
						buffer[offset + 7] = ParsingHelpers.ByteToBcd((Byte)now.Hour);
						buffer[offset + 8] = ParsingHelpers.ByteToBcd((Byte)now.Minute);
						buffer[offset + 9] = ParsingHelpers.ByteToBcd((Byte)now.Second);
						return offset + 10;

					default:
						return 0;
				}
			}
		}

		/// <summary>
		/// Normalizes the items before packing. A lone item with nonzero Int16Value gets a closing
		/// off item at day 6 23:59, a lone zero item empties the list, and a leading zero item is
		/// dropped.
		/// </summary>
		public static void PrepareTpgData(SbusDataType dataType, BasicTpgValue tpgVal, Byte[] buffer, Int32 offset)
		{
			List<BasicTpgValueItem> items = new List<BasicTpgValueItem>();

			items.AddRange(tpgVal.WeekItems);

			if (items.Count == 1)
			{
				if (items[0].Int16Value != 0)
				{
					items.Add(new BasicTpgValueItem() { StartTime = new TimeSpan(6, 23, 59, 0), BoolValue = false, Int16Value = 0, Float32Value = 0 });
				}
				else
				{
					items.Clear();
				}
			}

			// Pokud je prvni cas 0, pak se zadala zkratka 1:00-1:100 => 0. Smazeme tedy uvodni 0, ktera je z tohoto zkraceni nabyta.
			if (items.Count > 0 && items[0].Int16Value == 0)
			{
				items.RemoveAt(0);
			}

			// An on item (Int16Value 1) followed by an item on another day is split at midnight.
			// An off item at 23:59 of its day and an on item at 00:00 of the next day are inserted
			// after it, so on at day 2 10:00 gains off day 2 23:59 and on day 3 00:00.
			for (Int32 i = 0; i < items.Count - 1; i++)
			{
				if (items[i].StartTime.Days != items[i + 1].StartTime.Days && items[i].Int16Value == 1)
				{
					var startTime1 = items[i].StartTime;
					items.Insert(i + 1, new BasicTpgValueItem() { StartTime = new TimeSpan(startTime1.Days, 23, 59, 0), BoolValue = false, Int16Value = 0, Float32Value = 0 });
					var startTime2 = items[i].StartTime;
					items.Insert(i + 2, new BasicTpgValueItem() { StartTime = new TimeSpan(startTime2.Days + 1, 0, 0, 0), BoolValue = true, Int16Value = 1, Float32Value = 1 });
				}
			}

			// Ted mame list dvojic, kde 0 je cas a 1 je statu.
			ReduceTpgItems(dataType, ref items);

			// Vsem zbylym polozkam, ktere nas telegram nenaplnil, jsme implicitne 0 v 00:00.
			switch (dataType)
			{
				case SbusDataType.TPG_TwoTransitionsPerDay:
					// The full area is cleared, 56 or 112 bytes (14 or 28 four-byte values).
					for (var i = offset; i < offset + 56; i++)
					{
						buffer[i] = 0x00;
					}
					break;
				case SbusDataType.TPG_FourTransitionsPerDay:
					for (var i = offset; i < offset + 112; i++)
					{
						buffer[i] = 0x00;
					}
					break;
			}

			// naplnit telegram
			var indexInDay = new Int32[7];
			for (Int32 i = 0; i < items.Count; i++)
			{
				switch (dataType)
				{
					case SbusDataType.TPG_TwoTransitionsPerDay:
						// prvni elementy v den
						Int32 index = offset + (items[i].StartTime.Days * 4 + (items[i].BoolValue ? 0 : 1) * 4 * 7);
						Int32 value = items[i].StartTime.Hours * 100 + items[i].StartTime.Minutes;
						buffer[index] = (Byte)((Int32)(value & 0xFF000000) >> 24);
						buffer[index + 1] = (Byte)((Int32)(value & 0xFF0000) >> 16);
						buffer[index + 2] = (Byte)((Int32)(value & 0xFF00) >> 8);
						buffer[index + 3] = (Byte)(value & 0xFF);
						break;
					case SbusDataType.TPG_FourTransitionsPerDay:
						if (i % 2 == 0 && i + 1 < items.Count)
						{
							// Each day takes 16 bytes, which is four slots. Each slot packs an
							// ON/OFF pair as two 16-bit times, so 6:00 to 18:00 becomes (600 <<
							// 16) + 1800. Items are read in pairs, so a trailing unpaired item is
							// skipped.
							Int32 indexX = offset + (4 * 4 * items[i].StartTime.Days + 4 * indexInDay[items[i].StartTime.Days]);
							Int32 slot = items[i].StartTime.Hours * 100 + items[i].StartTime.Minutes;
							slot <<= 16;
							slot += (items[i + 1].StartTime.Hours * 100 + items[i + 1].StartTime.Minutes);

							buffer[indexX] = (Byte)((Int32)(slot & 0xFF000000) >> 24);
							buffer[indexX + 1] = (Byte)((Int32)(slot & 0xFF0000) >> 16);
							buffer[indexX + 2] = (Byte)((Int32)(slot & 0xFF00) >> 8);
							buffer[indexX + 3] = (Byte)(slot & 0xFF);

							// Counts the slots used per day, so the next pair on the same day goes
							// into the following 4-byte slot.
							indexInDay[items[i].StartTime.Days]++;
							i++;
						}
						break;
				}
			}
		}

		/// <summary>
		/// Method reduces TPG items.
		/// </summary>
		/// <param name="dataType">Telegram TPG data type that determine maximum items per day</param>
		/// <param name="tpgItems">Set of TPG items to be reduce. On exit this list contains reduced items set.</param>
		public static void ReduceTpgItems(SbusDataType dataType, ref List<BasicTpgValueItem> tpgItems)
		{
			Int32[] indexInDay = new int[7];
			// Limit on counted items per day: 1 for TPG_TwoTransitionsPerDay and 4 for any other
			// type.
			Int32 maxItems = dataType == SbusDataType.TPG_TwoTransitionsPerDay ? 1 : 4;


			// Pocitame pocet polozek na ruzne dny.
			for (Int32 i = 0; i < tpgItems.Count; i += 2)
			{
				// Only every second item is counted, by its day, because items are taken as on/off
				// pairs. Three pairs on day 2 give indexInDay[2] = 3.
				indexInDay[tpgItems[i].StartTime.Days]++;
			}

			Int32 indexOfTransition = 0;
			// Pokud je na nejakem dny vice polozek nez je povoleno, pak se tato redukce pocitSpoctou
			for (Int32 i = 0; i < 7; i++)
			{
				if (indexInDay[i] > maxItems)
				{
					// Tato pozice se dostane na index prvniho dvojice na danem dnu.
					BasicTpgValueItem item;
					// Scans to the first item of day i and leaves indexOfTransition one past it.
					// The index is not reset between days.
					do
					{
						item = tpgItems[indexOfTransition++];
					}
					while (item.StartTime.Days != i && indexOfTransition < tpgItems.Count);

					// A pokud je redukovany den nedele a predtim je jako posledni polozka 0, pak tu kvuli zachovani kontinuity 
					// musime take smazat. V opacnem pripade bychom mohli ztratit jednu statu a TPG by se posunulo.
					if (indexOfTransition > 0 && i == 0 && tpgItems[indexOfTransition - 1].BoolValue == false)
					{
						--indexOfTransition;
						tpgItems.RemoveAt(indexOfTransition);
						indexInDay[i]--;
					}

					// Ted na dni odesbere polozky v poctu rozdilu skutecneho a povoleneho poctu polozek.
					var delta = indexInDay[i] - maxItems;
					// Removal starts just after the day's first item, so the inner off/on pairs
					// are deleted. With limit 1, the day on 06:00, off 08:00, on 10:00, off 12:00
					// becomes on 06:00, off 12:00.
					while (tpgItems[indexOfTransition].StartTime.Days == i && indexOfTransition < tpgItems.Count && delta-- > 0)
					{
						tpgItems.RemoveAt(indexOfTransition);
						tpgItems.RemoveAt(indexOfTransition);
					}
				}
			}
		}

		/// <summary>
		/// Same Saia-to-IEEE conversion as ParseSaiaFloat, but at a raw index with no DataOffset.
		/// On big-endian machines the assembled little-endian bytes are reversed into m_TmpBuffer
		/// before ToSingle.
		/// </summary>
		public static float ToIEEEFloat(byte[] saiaBuffer, int startIndex)
		{
			// Konstantni casti
			var m1 = saiaBuffer[startIndex];
			m_FloatConversionBuffer[1] = saiaBuffer[startIndex + 1];
			m_FloatConversionBuffer[0] = saiaBuffer[startIndex + 2];

			// Variabilni exponent
			var m2 = saiaBuffer[startIndex + 3];

			var exp = (Byte)(m2 & 0x7F);

			exp += 62;
			// [31] 0
			// [29] <- [25] -> [17] -> [9]
			m_FloatConversionBuffer[3] = (Byte)((exp >> 1) | (m2 & 0x80));
			// [30] <- [22] < [14] -> [6]
			// [7] -> [23]
			m_FloatConversionBuffer[2] = (Byte)((m1 & 0x7F) | ((exp & 1) << 7));

			if (BitConverter.IsLittleEndian)
			{
				return BitConverter.ToSingle(m_FloatConversionBuffer, 0);
			}
			else
			{
				m_TmpBuffer[0] = m_FloatConversionBuffer[3];
				m_TmpBuffer[1] = m_FloatConversionBuffer[2];
				m_TmpBuffer[2] = m_FloatConversionBuffer[1];
				m_TmpBuffer[3] = m_FloatConversionBuffer[0];

				return BitConverter.ToSingle(m_TmpBuffer, 0);
			}
		}
		/// <summary>
		/// Reverse of ToIEEEFloat: the float's bytes are first put into little-endian order in
		/// m_TmpBuffer, then split into the Saia layout as PlaceSaiaFloat does, writing 4 bytes
		/// from index.
		/// </summary>
		public static void FromIEEEFloat(Single value, Byte[] buffer, Int32 index)
		{
			var floatBytes = BitConverter.GetBytes(value);

			if (BitConverter.IsLittleEndian)
			{
				m_TmpBuffer[0] = floatBytes[0];
				m_TmpBuffer[1] = floatBytes[1];
				m_TmpBuffer[2] = floatBytes[2];
				m_TmpBuffer[3] = floatBytes[3];
			}
			else
			{
				m_TmpBuffer[0] = floatBytes[3];
				m_TmpBuffer[1] = floatBytes[2];
				m_TmpBuffer[2] = floatBytes[1];
				m_TmpBuffer[3] = floatBytes[0];
			}

			// Konstantni casti
			buffer[index + 2] = m_TmpBuffer[0];
			buffer[index + 1] = m_TmpBuffer[1];

			var m1 = m_TmpBuffer[2];
			var m2 = m_TmpBuffer[3]; // Zde je exponent a znamenko

			// Variabilni exponent
			var exp = (Byte)((m2 << 1) | (m1 >> 7));

			exp -= 62;

			exp |= (Byte)(m2 & 0x80);

			buffer[index + 3] = exp;

			buffer[index] = (Byte)(m1 & 0x7F);
		}




		/// <summary>
		/// Static scratch buffers shared by all calls to the two float converters. Each call
		/// overwrites them.
		/// </summary>
		private static Byte[] m_FloatConversionBuffer = new Byte[4];
		private static Byte[] m_TmpBuffer = new Byte[4];
	}
}
