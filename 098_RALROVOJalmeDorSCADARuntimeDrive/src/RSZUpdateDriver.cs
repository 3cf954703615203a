/*
 * Polls station-addressed devices over a serial client channel using short ASCII telegrams, and
 * writes values back to them. A read builds a request in m_WriteBuffer, encodes it, and sends it
 * through SendAndReceive, which retries up to three times and checks that the reply echoes the
 * request's address bytes. The reply left in m_ReadBuffer is then parsed into double, Int64 or
 * DateTime values. For TPG items, eight telegrams are gathered into m_InTpgArray and
 * ParseAndUpdateTpg turns them into schedule entries. All calls share the instance buffers and
 * m_ExpectedLen, so each exchange overwrites the previous one's data. AssociatedChannel and the
 * parameters must be set before InitDriver opens the channel, and RegisterData must run before
 * long or TPG reads, which scan the registered list.
 */
using System;
using System.Xml;
using System.Collections;
using System.Threading;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.RSZ
{
	public partial class RSZUpdateDriver : IClientUpdatesDriver
	{
		/// <summary>
		/// Nothing is asynchronous here, so there is nothing to cancel.
		/// </summary>
		public void CancelAllAsyncOperations() { }
		public bool SupportsAsync => false;
		/// <summary>
		/// Runs UpdateItem synchronously on the caller's thread and only then returns an already
		/// completed task.
		/// </summary>
		public System.Threading.Tasks.Task UpdateItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_update) { UpdateItem(item_to_update); return System.Threading.Tasks.Task.FromResult(true); }
		/// <summary>
		/// Likewise runs WriteItem to completion and wraps its result in a finished task.
		/// </summary>
		public System.Threading.Tasks.Task<bool> WriteItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_write) => System.Threading.Tasks.Task.FromResult(WriteItem(item_to_write));
		public RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDriverParameters CreateDriverParameters() => new RSZDriverParameters();
		public string DefaultName => "rSZUpdateDriver";
		/// <summary>
		/// Persistence is routed through the XML methods LoadFromXML and SaveToXML below.
		/// </summary>
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
		public System.Guid TypeId => DriverGUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
		/// <summary>
		/// Size of each stored incoming TPG telegram; reads copy m_ExpectedLen (168) bytes into it.
		/// </summary>
		private const int TPG_IN_LEN  = 170;
		/// <summary>
		/// Size of each outgoing TPG telegram; BuildWriteTelegram sends the whole array, so every
		/// TPG write telegram is 200 bytes long.
		/// </summary>
		private const int TPG_OUT_LEN = 200;

		/// <summary>
		/// Defaults used until InitDriver copies the configured values. The first two bound the
		/// wait for the first reply byte of a normal or TPG request.
		/// </summary>
		TimeSpan m_readtimeout		= TimeSpan.FromMilliseconds(1500);
		TimeSpan m_readtpgtimeout	= TimeSpan.FromMilliseconds(1500);
		/// <summary>
		/// Wait for each following reply byte; a gap longer than this ends the reply.
		/// </summary>
		TimeSpan m_bytetimeout		= TimeSpan.FromMilliseconds(500);

		public static readonly Guid DriverGUID = new Guid("8FFD2D26-A630-419f-92EE-C61C8494A1DE");

		/// <summary>
		/// Set through AssociatedChannel; every exchange goes through it.
		/// </summary>
		IClientDataUpdateChannel	m_client_channel;
		/// <summary>
		/// Reference stored by RegisterData; a long reply updates every matching item in it, not
		/// just the one polled.
		/// </summary>
		UpdaterItemsList			m_registered_items;
		/// <summary>
		/// May be null when DriverParameters was given another type; InitDriver then reports an
		/// error and keeps the default timeouts.
		/// </summary>
		RSZDriverParameters			m_DriverParams;

		/// <summary>
		/// Outgoing telegrams are built here and encoded in place, so the buffer holds encoded
		/// bytes after each send.
		/// </summary>
		byte[]						m_WriteBuffer;
		/// <summary>
		/// Holds the last reply after DecodeBuffer; UpdateItem reads values from it by fixed
		/// offsets.
		/// </summary>
		byte[]						m_ReadBuffer;
		/// <summary>
		/// SendAndReceive rebuilds the request here to compare it with the reply without disturbing
		/// m_WriteBuffer.
		/// </summary>
		byte[]						m_TmpBuffer;
		/// <summary>
		/// Reply length a TPG read or a long telegram must have, set to 168 by BuildReadTelegram
		/// and UpdateItem.
		/// </summary>
		int							m_ExpectedLen;

		/// <summary>
		/// One slot per TPG letter, 'h' + index for indexes 0 to 7, filled by UpdateItem and
		/// scanned by ParseAndUpdateTpg.
		/// </summary>
		byte[][]					m_InTpgArray = new byte[][] {new byte[TPG_IN_LEN],
																 new byte[TPG_IN_LEN],
																 new byte[TPG_IN_LEN],
																 new byte[TPG_IN_LEN],
																 new byte[TPG_IN_LEN],
																 new byte[TPG_IN_LEN],
																 new byte[TPG_IN_LEN],
																 new byte[TPG_IN_LEN]};
		/// <summary>
		/// Eight outgoing TPG telegrams, sent in index order by WriteItem; they are copied before
		/// encoding and so stay in plain form.
		/// </summary>
		byte[][]					m_OutTpgArray = new byte[][] {new byte[TPG_OUT_LEN],
																  new byte[TPG_OUT_LEN],
																  new byte[TPG_OUT_LEN],
																  new byte[TPG_OUT_LEN],
																  new byte[TPG_OUT_LEN],
																  new byte[TPG_OUT_LEN],
																  new byte[TPG_OUT_LEN],
																  new byte[TPG_OUT_LEN]};
		/// <summary>
		/// Text copied into the remaining TPG slots once a read finds the end of the data; it must
		/// hold at least m_ExpectedLen characters because that many bytes are copied from it.
		/// </summary>
		string m_EmptyTel = "U001<0h 0000 0000 0000 0000 0000 0000 0000 0000 0000 0000 0000 0000 0000 0000 0000 0000 0000 0000 0000 0000 0000 0000 0000 0000 0000 0000 0000 0000 0000 0000 0000 0000 ";
		byte[] m_EmptyTelBytes;

		public RSZUpdateDriver()
		{
			m_WriteBuffer = new byte[512];
			m_ReadBuffer  = new byte[512];
			m_TmpBuffer   = new byte[512];
			// Converted once so the fill-in copy in UpdateItem needs no per-read encoding.
			m_EmptyTelBytes = System.Text.Encoding.ASCII.GetBytes(m_EmptyTel);
		}

		/// <summary>
		/// Builds an 8-byte request in the given buffer and encodes it in place; the returned
		/// length is always 8. For TPG it also writes a ninth byte, which is neither encoded nor
		/// sent, and sets m_ExpectedLen as a side effect.
		/// </summary>
		int BuildReadTelegram(RSZHWAddress rsz_addr, Type itemType, byte tpgLetter, byte[] buffer)
		{
			int iLength = 8;
			
			if ( itemType != typeof(TPGValue) )			// Wszystko oprócz TPG
			{
				iLength = 8;
				buffer[0] = 0x50;										// "P"
            
				// Station number as three digits, for example 7 gives "007".
				string sAddr = string.Format("{0:D3}",rsz_addr.StationAddress);		// 3 znaki ID
				for (int iCnt = 0; iCnt < sAddr.Length; iCnt++)
				{
					buffer[1 + iCnt] = (byte)sAddr[iCnt];
				}
            
				if ( itemType != typeof(DateTime) )
				{
					if ( rsz_addr.UseShortTlg == false )
					{
						// Long requests ask for a whole bank: addresses 0 to 31 share one request
						// and 40 to 55 another. For an address outside both ranges neither branch
						// writes bytes 4 and 5, so they keep whatever the buffer already held.
						if ( rsz_addr.Address >= 0 && rsz_addr.Address < 32 )
						{
							// These events also fire when SendAndReceive rebuilds the request for
							// its echo check, so the log shows them twice per exchange.
							m_client_channel.LaunchDataTransmissionEvent( new TransmittedDataDescription("RSZ: Long 0-31") );
							buffer[4] = 0x38;									// "8" - long adres, początkowy
							buffer[5] = 0x30;									// "0" - long adres, końcowy
						}
						if ( rsz_addr.Address >= 40 && rsz_addr.Address < 56 )
						{
							m_client_channel.LaunchDataTransmissionEvent( new TransmittedDataDescription("RSZ: Long 40-56") );
							buffer[4] = 0x3C;									// "<" - long adres, początkowy
							buffer[5] = 0x30;									// "0" - long adres, końcowy
						}
					}
					else
					{
						m_client_channel.LaunchDataTransmissionEvent( new TransmittedDataDescription("RSZ: Short") );

						// For example, Address 5 becomes "05".
						string sItemAddr = string.Format ("{0:D2}",rsz_addr.Address);	// 2 znaki adres skrócony
						buffer[4] = (byte)sItemAddr[0];
						buffer[5] = (byte)sItemAddr[1];
					}
					buffer[6] = (byte)rsz_addr.Letter;						// litera stacji (adres stacji)
					buffer[7] = 0x2F;										// "/" - koniec wiadomości
				}
				else		// Adres stacji i czasu podrzędnej RSZ
				{
					buffer[4] = 0x34;										// "4" - adres zegegara
					buffer[5] = 0x30;										// "0" - adres zagara
					buffer[6] = 0x4C;										// "L" - BCD format
					buffer[7] = 0x2F;										// "/" - koniec wiadomości
				}
			}
			else						// Adres dla TPG
			{
				buffer[0] = 0x50;										// "P"
            
				string sAddr = string.Format ("{0:D3}",rsz_addr.StationAddress);		// 3 znaki ID
				for (int iCnt = 0; iCnt < sAddr.Length; iCnt++)
				{
					buffer[1 + iCnt] = (byte)sAddr[iCnt];
				}
            
				buffer[4] = 0x3C;											// "<" - long adres, początkowy
				buffer[5] = 0x30;											// "0" - long adres, końcowy
				buffer[6] = tpgLetter;										// Litera TPG z którego czytamy
				buffer[7] = 0x2F;											// "/" - koniec wiadomości
				buffer[8] = 0x00;											// Nie podaję - czytam pierwsze
				// The fixed length a complete TPG reply must have; UpdateItem abandons the TPG
				// read on any other count.
				m_ExpectedLen = 168;										// Spodziewana lączna długość telegramu
			}

			// Bytes 0 to 7 are translated through EncodeBuffer's table before they go on the line.
			EncodeBuffer(buffer, iLength);
			
			return iLength;
		}

		/// <summary>
		/// Fills the 9-byte header of a write telegram in m_WriteBuffer and returns the offset
		/// where WriteItem appends the value. The buffer is not encoded here; callers encode it
		/// after adding the payload and terminator. For TPG, tpgState (0 to 7) selects which stored
		/// outgoing telegram to copy.
		/// </summary>
		int BuildWriteTelegram(RSZHWAddress rsz_addr, Type itemType, int tpgState)
		{
			int iLength = 9;
            
			if ( itemType != typeof(TPGValue) )		// Wszystko poza TPG-iem
			{
				m_WriteBuffer[0] = 0x50;						// "P"
            
				string sAddr = string.Format ("{0:D3}",rsz_addr.StationAddress);		// 3 znaki ID
				for (int iCnt = 0; iCnt < sAddr.Length; iCnt++)
				{
					m_WriteBuffer[1 + iCnt] = (byte)sAddr[iCnt];
				}

				if ( itemType != typeof(DateTime) )
				{
					string sItemAddr = string.Format ("{0:D2}",rsz_addr.Address);	// 2 znaki adres skrócony
					for (int iCnt = 0; iCnt < sItemAddr.Length; iCnt++)
					{
						m_WriteBuffer[4 + iCnt] = (byte)sItemAddr[iCnt];
					}
				
					// Letter 'N' is sent as 'D' in write requests; every other letter goes out
					// unchanged.
					switch ( rsz_addr.Letter )
					{
						case 'N':
							m_WriteBuffer[6] = 0x44;					// "D" - litera odczytu danych do nastaw
							m_WriteBuffer[7] = 0x20;					// " " - jednoznakowe oznaczenie funkcji
							m_WriteBuffer[8] = 0x40;					// "@" - slowo bezpieczeństwa
							break;

						default:
							m_WriteBuffer[6] = (byte)rsz_addr.Letter;	// litera stacji (adres stacji)
							m_WriteBuffer[7] = 0x20;					// " " - jednoznakowe oznaczenie funkcji
							m_WriteBuffer[8] = 0x40;					// "@" - slowo bezpieczeństwa
							break;
					}
				}
				else			// Adres stacji i czasu podrzędnej RSZ
				{
					m_WriteBuffer[4] = 0x34;						// "4" - adres zegegara
					m_WriteBuffer[5] = 0x30;						// "0" - adres zagara
					m_WriteBuffer[6] = 0x42;						// "B" - BCM format
					m_WriteBuffer[7] = 0x20;						// " " - jednoznakowe oznaczenie funkcji
					m_WriteBuffer[8] = 0x40;						// "@" - slowo bezpieczeństwa
				}
			}
			else					// Dla TPG
			{
				// The whole 200-byte slot is copied and becomes the sent length.
				iLength = m_OutTpgArray[tpgState].Length;			// Calkowita długość
				Array.Copy(m_OutTpgArray[tpgState], m_WriteBuffer,iLength);
			}
			
			return iLength;
		}
		
		/// <summary>
		/// Converts a 4-character (or, for counters, 8-character) field from a reply into the
		/// variable's runtime value. Returns false only when parsing or storing throws. Variables
		/// of any other type are left untouched and still count as success.
		/// </summary>
		bool UpdateSingleItem(UpdaterItem item, string sValue, char cLetter)
		{
			bool bIsTpgItem = item.CommVariable.UnderlyingType == typeof(TPGValue);
			RSZHWAddress hwAddr = item.CommVariable.CommunicationParameters as RSZHWAddress;

			m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Update single item: '" + item.CommVariable.Name + "', SN=" + hwAddr.StationAddress +
				", L=" + hwAddr.Letter + ", A=" + hwAddr.Address + ", TPG = " + bIsTpgItem + ", F=" + hwAddr.Function));

			try
			{
				if ( item.CommVariable.UnderlyingType == typeof(double) )
				{
					// The field is read as a decimal integer, for example "0123" gives 123;
					// non-numeric text throws and makes the method return false.
					int iValue = System.Xml.XmlConvert.ToInt32(sValue);
					m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Value: '" + iValue + "'"));
					item.CommVariable.SetDoubleValue( ValueSelection.Runtime, (double)iValue, RuntimeValueAttributes.NowAndGood, ValueTransformation.FromDevice );
				}
				if ( item.CommVariable.UnderlyingType == typeof(Int64) )
				{
					// Each of the first two characters carries one nibble offset from '@', low
					// nibble first. For example "AB" gives 1 | (2 << 4) = 33. This mirrors the
					// lo/hi encoding in WriteItem.
					int iValue = (sValue[0] - 64) & 0x0F | ((sValue[1] - 64) & 0x0F) << 4;
					m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Value: '" + iValue + "'"));
					item.CommVariable.SetInt64Value( ValueSelection.Runtime, (Int64)iValue, RuntimeValueAttributes.NowAndGood, ValueTransformation.FromDevice );
				}
			}
			catch ( Exception e )
			{
				m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Exception thrown '" + e.Message + "'"));
				return false;
			}
			return true;
		}

		/// <summary>
		/// Replaces, in place, every byte of value 0x20 or more with the table entry at index (byte
		/// − 0x20). Bytes below 0x20 pass through unchanged.
		/// </summary>
		void EncodeBuffer(byte[] buffer, int length)
		{
			byte[] conv = new byte[] { 0xA0, 0x21, 0x22, 0x23, 0x24, 0x25, 0x26, 0x27, 0x28, 0x29, 0x2A, 0x2B,
									   0x2C, 0x2D, 0x2E, 0xAF, 0x30, 0xB1, 0xB2, 0x33, 0xB4, 0x35, 0x36, 0xB7,
									   0xB8, 0x39, 0x3A, 0xBB, 0x3C, 0xBD, 0x3E, 0x3F, 0xC0, 0x41, 0x42, 0xC3,
									   0x44, 0xC5, 0xC6, 0x47, 0x48, 0xC9, 0xCA, 0x4B, 0xCC, 0x4D, 0x4E, 0xCF,
									   0x50, 0x51, 0x52, 0x53, 0x54, 0x55, 0x56, 0x57, 0x58, 0x59, 0x5A, 0x5B,
									   0x5C, 0x5D, 0x5E, 0x5F, 0x60, 0xE1, 0xE2, 0x63, 0xE4, 0x65, 0x66, 0xE7,
									   0xE8, 0x69, 0x6A, 0xEB, 0x6C, 0xED, 0xEE, 0x6F, 0xF0, 0x71, 0x72, 0xF3,
									   0x74, 0xF5, 0xF6, 0x77, 0x78, 0xF9, 0xFA, 0x7B, 0xFC, 0x7D, 0x7E, 0xFF };

			for ( int iCnt = 0; iCnt < length; iCnt++ )
			{
				if ( buffer[iCnt] - 0x20 >= 0 )
				{
					buffer[iCnt] = conv[buffer[iCnt] - 0x20];
				}
			}
		}

		/// <summary>
		/// Clears the top bit of each byte. Replies, and the request rebuilt for comparison, are
		/// checked in this masked form.
		/// </summary>
		void DecodeBuffer(byte[] buffer, int iLength)
		{
			for ( int iCnt = 0; iCnt < iLength; iCnt++ )
			{
				buffer[iCnt] &= 0x7F;
			}
		}

		/// <summary>
		/// Reads two ASCII digits as a decimal number, for example '1','2' gives 12. It assumes
		/// both bytes are digits.
		/// </summary>
		int GetDecFromBcd(byte[] buffer, int position)
		{
			return 10 * (buffer[position] - 0x30) + (buffer[position + 1] - 0x30);
		}

		/// <summary>
		/// Non-TPG overload: uses the normal first-byte timeout, with no extra delay and no TPG
		/// letter in the echo check.
		/// </summary>
		public int SendAndReceive(RSZHWAddress hw_addr, Type itemType, byte[] buffer, int length)
		{
			return SendAndReceive(hw_addr,itemType,buffer,length,false,(byte)0x00);
		}
		/// <summary>
		/// Returns the number of reply bytes read, or 0 when all three attempts time out or return
		/// a reply for another address.
		/// </summary>
		public int SendAndReceive(RSZHWAddress hw_addr, Type itemType, byte[] buffer, int length, bool tpg, byte tpgLetter)
		{
			const int iRetryCount = 3;
			for ( int i = 0; i < iRetryCount; i++ )
			{
				// Stale input from an earlier exchange is discarded so it cannot be taken for this
				// reply.
				m_client_channel.ClearInput();
				m_client_channel.Write( buffer, 0, length );

				// TPG requests wait an extra second before listening.
				if ( tpg ) Thread.Sleep(1000);

				// A reply counts as started only if its first byte arrives within the timeout; the
				// rest is read one byte at a time.
				int iToRead = m_client_channel.ReadBlock(m_ReadBuffer, 0, 1, (tpg) ? m_readtpgtimeout : m_readtimeout);

				if (iToRead ==  1)
				{
					// Czytam pozostałe dane
					int iRead = 1;
					// Reading stops at the first byte timeout or when the 512-byte buffer is full.
					while( iToRead > 0 && iRead < m_ReadBuffer.Length )
					{
						iToRead = m_client_channel.ReadBlock(m_ReadBuffer, iRead, 1, m_bytetimeout);
						iRead += iToRead;
					}

					// Decode buffer
					DecodeBuffer(m_ReadBuffer, iRead);
            
					// Only replies starting with 'U' are checked against the address; any other
					// first byte is accepted as is.
					if ( m_ReadBuffer[0] == (byte)'U' )
					{
						// Sprawdz czy to ta stacja
						int iCnt = BuildReadTelegram(hw_addr, itemType, (tpg) ? tpgLetter : (byte)0x00, m_TmpBuffer);
						// The request is rebuilt and masked the same way as the reply, so bytes 1
						// to 6 (station digits, address pair and letter) compare like for like.
						DecodeBuffer(m_TmpBuffer,iCnt);

						// Porównanie polegające na uciąeniu znaku końca telegramu w m_tmpBuffer
						if ( iCnt > 0 )
						{
							bool bID_equal = true;
							for ( int j = 1; j < 7 && bID_equal; j++ )
							{
								if ( m_TmpBuffer[j] != m_ReadBuffer[j] )
								{
									bID_equal = false;
								}
							}
							// A mismatch moves on to the next attempt, which clears input and
							// sends the request again.
							if ( bID_equal == false ) continue;
						}
					}

					// Telegram ok
					Thread.Sleep(250);			// opóźnienie
					// Success is returned after a 250 ms pause, so the next request does not start
					// at once.
					return iRead;				// Telegram OK
				}
				else
				{
					m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("SendAndReceive timeout"));
				}
			}

			return 0;										// Timeout
		}

		/// <summary>
		/// Polls one item and stores the decoded value, possibly also in other registered items.
		/// Any failure, including exceptions from parsing or a null address, raises
		/// OnCommunicationError with this item instead of propagating.
		/// </summary>
		public void UpdateItem(UpdaterItem item_to_update)
		{
			try
			{
				bool bIsTpgItem = item_to_update.CommVariable.UnderlyingType == typeof(TPGValue);
				bool bItemUpdateError = true;
				RSZHWAddress hwAddr = item_to_update.CommVariable.CommunicationParameters as RSZHWAddress;
			
				m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Update item: '" + item_to_update.CommVariable.Name + "', SN=" + hwAddr.StationAddress + 
					", L=" + hwAddr.Letter + ", A=" + hwAddr.Address + ", TPG = " + bIsTpgItem + ", F=" + hwAddr.Function));

				// A read-only variable gets its current runtime value stored again as NowAndGood
				// before the device is asked.
				if ( (item_to_update.CommVariable.Access & VariableDataAccess.Writable) != VariableDataAccess.Writable )
				{
					// Czytaj wartość i wstaw ją jako bieżącą
					RuntimeValueAttributes rva;
					object oValue = item_to_update.CommVariable.GetValue(ValueSelection.Runtime, out rva, ValueTransformation.None);
					item_to_update.CommVariable.SetValue( ValueSelection.Runtime, oValue, RuntimeValueAttributes.NowAndGood, ValueTransformation.None );
				}

				// The error flag starts true and is cleared only by a successful update along one
				// of the paths below.
				if ( bIsTpgItem == false )				// Wszystko poza TPG-iem
				{
					int iLength = BuildReadTelegram(hwAddr,item_to_update.CommVariable.UnderlyingType,0x00,m_WriteBuffer);							// Obsługa trybów pracy

					if ( iLength > 1 )
					{
						int iBytesRead = SendAndReceive(hwAddr, item_to_update.CommVariable.UnderlyingType, m_WriteBuffer, iLength);
					
						if ( iBytesRead > 0 )
						{
							// Przetwarzanie
							if ( item_to_update.CommVariable.UnderlyingType != typeof(DateTime) )
							{
								char Letter = (char)m_ReadBuffer[6];
								if (hwAddr.UseShortTlg == false)
								{
									bool bItemText_ValueSet = false;
									bool bDataItem_RSZ40 = (m_ReadBuffer[4] == 0x3C);             // Długi telegram z wartościami
									// Long replies are complete only at 168 bytes; shorter ones
									// are processed only when AllowPartialTelegrams is set, and
									// otherwise leave the error flag set.
									m_ExpectedLen = 168;
									if ( iBytesRead == m_ExpectedLen || m_DriverParams.AllowPartialTelegrams )
									{
										// One long reply carries a whole bank, so every registered
										// item with the same station, letter and bank is updated
										// from it.
										for ( int i = 0; i < m_registered_items.Count; i++ )
										{
											UpdaterItem Item = m_registered_items[i];
											RSZHWAddress ItemAddr = Item.CommVariable.CommunicationParameters as RSZHWAddress;
											// The reply's bank is recognised by '<' in byte 4, the
											// item's by an address of 40 or more; both must agree.
											bool bItemAddr_RSZ40 = (ItemAddr.Address >= 40);

											string sID = "000";
											sID = string.Format("{0}{1}{2}",(char)m_ReadBuffer[1],(char)m_ReadBuffer[2],(char)m_ReadBuffer[3]);
											// Station number taken from reply bytes 1 to 3;
											// non-digits throw and end in the outer catch.
											int iID = System.Xml.XmlConvert.ToInt32(sID);
               
											// Update itemu - dla Longów i dla TPG
											if ( ItemAddr.StationAddress == iID && ItemAddr.Letter == Letter && bDataItem_RSZ40 == bItemAddr_RSZ40 && Item.GetType() != typeof(DateTime) )
											{
												string sValue = "    ";

												int ItemAddr_short = ItemAddr.Address;
												if ( ItemAddr_short >= 40 ) ItemAddr_short -= 40;
												// Fields are 5 bytes apart starting at offset 8,
												// with the address taken within its bank. For
												// example, Address 43 gives 3 and 8 + 3*5 = 23, so
												// bytes 23 to 26.
												int iAddress = 8 + ItemAddr_short * 5;

												// Only fields that lie completely inside the bytes
												// received are used, which matters for partial
												// telegrams.
												if ( (iAddress + 3) < iBytesRead ) 							// Wewnątrz dopuszczalnego zakresu
												{
													sValue = string.Format("{0}{1}{2}{3}",
														(char)m_ReadBuffer[iAddress], (char)m_ReadBuffer[iAddress + 1], (char)m_ReadBuffer[iAddress + 2], (char)m_ReadBuffer[iAddress + 3]);

													m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription(sValue));
													if ( UpdateSingleItem(Item, sValue, Letter) )
													{
														if ( item_to_update == Item )
														{
															bItemText_ValueSet = true;
														}
														bItemUpdateError = false;
													}
												}
												else
												{
													m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Update single item: '" + Item.CommVariable.Name + "' - not found"));
												}
											}
										}
          
										// Updating other items is not enough: the call counts as
										// an error unless the polled item itself received a value.
										bItemUpdateError = bItemUpdateError || !bItemText_ValueSet;
									}
								}
								else		// short telegram
								{
									string sValue = "";

									// A counter reply gives eight digits, taken from bytes 18 to
									// 21 and 23 to 26 with byte 22 skipped. Other short replies
									// give four characters from bytes 8 to 11.
									if (hwAddr.Letter == 'N')		// Licznik
									{
										if ( iBytesRead >= 21 )
										{
											sValue = string.Format("{0}{1}{2}{3}",
												(char)m_ReadBuffer[18], (char)m_ReadBuffer[19], (char)m_ReadBuffer[20], (char)m_ReadBuffer[21]);
											sValue += string.Format("{0}{1}{2}{3}",
												(char)m_ReadBuffer[23], (char)m_ReadBuffer[24], (char)m_ReadBuffer[25], (char)m_ReadBuffer[26]);
										}
									}
									else
									{
										if ( iBytesRead >= 11 )
										{
											sValue = string.Format("{0}{1}{2}{3}",
												(char)m_ReadBuffer[8], (char)m_ReadBuffer[9], (char)m_ReadBuffer[10], (char)m_ReadBuffer[11]);
										}
									}
              
									// An empty string means the reply was too short to hold the
									// field.
									if ( sValue != "" )
									{
										m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription(sValue));
										if ( UpdateSingleItem(item_to_update, sValue, Letter) )
										{
											bItemUpdateError = false;
										}
									}
									else
									{
										m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Update single item: '" + item_to_update.CommVariable.Name + "' - not found"));
									}
								}
							}
							else		// DateTime
							{
								// Day at 18, month at 20, year from two digit pairs at 23 and 25
								// (century and year), hour at 33 and minute at 35, all as ASCII
								// digit pairs.
								int iDay    = GetDecFromBcd(m_ReadBuffer, 18);
								int iMonth  = GetDecFromBcd(m_ReadBuffer, 20);
								int iYear   = 100 * GetDecFromBcd(m_ReadBuffer,23) + GetDecFromBcd(m_ReadBuffer,25);
								int iHour   = GetDecFromBcd(m_ReadBuffer, 33);
								int iMinute = GetDecFromBcd(m_ReadBuffer, 35);

								// If the digits form no valid date, this default time is still
								// stored with NowAndGood and the update counts as ok; only a log
								// event records the failure.
								DateTime time = new DateTime(2000,1,1,0,0,0);
								try
								{
									time = new DateTime(iYear,iMonth,iDay,iHour,iMinute,0);
								}
								catch
								{
									m_client_channel.LaunchDataTransmissionEvent( new TransmittedDataDescription("Failed to update time, item '" + item_to_update.CommVariable.Name +
										"', value = " + iYear + "/" + iMonth + "/" + iDay + ", " + iHour + ":" + iMinute) );
								}

								item_to_update.CommVariable.SetValue( ValueSelection.Runtime, time, RuntimeValueAttributes.NowAndGood, ValueTransformation.FromDevice );
								bItemUpdateError = false;
							}
						}
					}
				}
				else		// TPG
				{
					// Passes 0 to 7 request TPG letters 'h' to 'o'; pass 8 parses what was
					// collected. A break leaves pass 8 unreached, so the error flag stays set.
					for ( int i = 0; i < 9; i++ )
					{
						if ( i < 8 )
						{
							int iLength = BuildReadTelegram(hwAddr, typeof(TPGValue), (byte)('h' + i), m_WriteBuffer);							
							if ( iLength > 0 )
							{
								int iBytesRead = SendAndReceive(hwAddr, typeof(TPGValue), m_WriteBuffer, iLength, true, (byte)('h' + i));
								// A TPG reply must be exactly m_ExpectedLen bytes; any other count
								// stops the whole TPG read.
								if ( iBytesRead != m_ExpectedLen ) break;

								m_client_channel.LaunchDataTransmissionEvent( new TransmittedDataDescription("Sauter read TPG - Ok") );

								// Only replies echoing '<0' are stored; otherwise the slot keeps
								// its earlier contents.
								if ( m_ReadBuffer[4] == 0x3C && m_ReadBuffer[5] == 0x30 )			// Trafienie - odczyt TPG
								{
									Array.Copy(m_ReadBuffer, m_InTpgArray[i], m_ExpectedLen);

									// When all three fields are zeros, the device has no more
									// data. The remaining slots are filled with the empty
									// telegram, and i is set to 7 so the loop's increment goes
									// straight to the parsing pass.
									if ( m_ReadBuffer[8]   == '0' && m_ReadBuffer[9]   == '0' && m_ReadBuffer[10]  == '0' && m_ReadBuffer[11]  == '0' &&	// T2 0.00-0.30
										 m_ReadBuffer[158] == '0' && m_ReadBuffer[159] == '0' && m_ReadBuffer[160] == '0' && m_ReadBuffer[161] == '0' &&	// T9 22.00-23.30
										 m_ReadBuffer[163] == '0' && m_ReadBuffer[164] == '0' && m_ReadBuffer[165] == '0' && m_ReadBuffer[166] == '0' )	// F  <0h
									{
										i++;
										for ( ; i < 8; i++ )
										{
											Array.Copy(m_EmptyTelBytes,m_InTpgArray[i],m_ExpectedLen);
										}
										i = 7;
									}
								}
							}
						}
						else if ( i == 8 )
						{
							// ParseAndUpdateTpg returns false only when the polled item has no RSZ
							// address.
							bItemUpdateError = !ParseAndUpdateTpg(item_to_update);
						}
					}
				}

				if ( bItemUpdateError == true )
				{
					m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("*-*-* CommunicationError *-*-*"));
					// The event receives the item so handlers know which poll failed.
					if ( OnCommunicationError != null ) OnCommunicationError(this,item_to_update);
				}
				else
				{
					m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Update ok"));
				}
			}
			catch ( Exception e )
			{
				m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("UpdateItem: Exception thrown '" + e.Message + "'"));
				if ( OnCommunicationError != null ) OnCommunicationError(this,item_to_update);
			}
		}

		/// <summary>
		/// Sends one value to the device. For non-TPG types it returns true once any reply byte
		/// arrives, without checking the reply's content. For TPG it sends the eight stored
		/// telegrams and returns false as soon as one of them gets no reply.
		/// </summary>
		public bool WriteItem(UpdaterItem item_to_write)
		{
			bool bIsTpgItem = item_to_write.CommVariable.UnderlyingType == typeof(TPGValue);
			RSZHWAddress hwAddr = item_to_write.CommVariable.CommunicationParameters as RSZHWAddress;
			
			m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Write item: '" + item_to_write.CommVariable.Name + "', TPG = " + bIsTpgItem));

			if ( bIsTpgItem == false )			// Wszystko poza TPG-iem
			{
				// The header is 9 bytes, so the payload starts at offset 9 and iInOffset counts
				// its length.
				int iLength = BuildWriteTelegram(hwAddr,item_to_write.CommVariable.UnderlyingType,0x00);								
				if ( iLength > 1 )
				{
					int iInOffset = 0;

					if ( item_to_write.CommVariable.UnderlyingType == typeof(double) )
					{								
						switch ( hwAddr.Letter )
						{
							// A counter is written as eight digits split into two groups. For
							// example 1234567 becomes "0123 @4567 @0000", 16 bytes in all.
							case 'N': // Licznik - tylko zapis wielokrotny
								RuntimeValueAttributes rva;
								int iValue_N = (int)item_to_write.CommVariable.GetDouble(ValueSelection.Target, out rva, ValueTransformation.ToDevice);
								// When the variable's communication block includes Target, the
								// written value is mirrored into Runtime at once rather than
								// waiting for the next poll.
								if ( (item_to_write.CommVariable.CommunicationBlock & ValueSelection.Target) == ValueSelection.Target )
								{
									item_to_write.CommVariable.SetDoubleValue(ValueSelection.Runtime, (double)iValue_N, RuntimeValueAttributes.NowAndGood, ValueTransformation.FromDevice);
								}
							
								string sValue_N = string.Format("{0:D8}",iValue_N);
								m_WriteBuffer[iLength]   = (byte)sValue_N[0];
								m_WriteBuffer[iLength+1] = (byte)sValue_N[1];
								m_WriteBuffer[iLength+2] = (byte)sValue_N[2];
								m_WriteBuffer[iLength+3] = (byte)sValue_N[3];

								m_WriteBuffer[iLength+4] = 0x20;		// " "
								m_WriteBuffer[iLength+5] = 0x40;		// "@"

								m_WriteBuffer[iLength+6] = (byte)sValue_N[4];
								m_WriteBuffer[iLength+7] = (byte)sValue_N[5];
								m_WriteBuffer[iLength+8] = (byte)sValue_N[6];
								m_WriteBuffer[iLength+9] = (byte)sValue_N[7];

								m_WriteBuffer[iLength+10] = 0x20;		// " "
								m_WriteBuffer[iLength+11] = 0x40;		// "@"

								m_WriteBuffer[iLength+12] = (byte)'0';
								m_WriteBuffer[iLength+13] = (byte)'0';
								m_WriteBuffer[iLength+14] = (byte)'0';
								m_WriteBuffer[iLength+15] = (byte)'0';

								iInOffset = 16;

								m_client_channel.LaunchDataTransmissionEvent( new TransmittedDataDescription("Writting value - Counter: '" + sValue_N + "'") );
								break;

							default:
								RuntimeValueAttributes rvax;
								int iValue_Def = (int)item_to_write.CommVariable.GetDouble(ValueSelection.Target, out rvax, ValueTransformation.ToDevice);							
								if ( (item_to_write.CommVariable.CommunicationBlock & ValueSelection.Target) == ValueSelection.Target )
								{
									item_to_write.CommVariable.SetDoubleValue(ValueSelection.Runtime, (double)iValue_Def, RuntimeValueAttributes.NowAndGood, ValueTransformation.FromDevice);
								}
							
								// Other letters take four digits, for example 42 becomes "0042".
								string sValue_Def = string.Format("{0:D4}",iValue_Def);
								m_WriteBuffer[iLength]   = (byte)sValue_Def[0];
								m_WriteBuffer[iLength+1] = (byte)sValue_Def[1];
								m_WriteBuffer[iLength+2] = (byte)sValue_Def[2];
								m_WriteBuffer[iLength+3] = (byte)sValue_Def[3];

								iInOffset = 4;

								m_client_channel.LaunchDataTransmissionEvent( new TransmittedDataDescription("Writting value - Double: '" + sValue_Def + "'") );
								break;
						}
					}
					
					if ( item_to_write.CommVariable.UnderlyingType == typeof(Int64) )
					{
						RuntimeValueAttributes rva64;
						int iValue_Def = (int)item_to_write.CommVariable.GetInt64(ValueSelection.Target, out rva64, ValueTransformation.ToDevice);
						if ( (item_to_write.CommVariable.CommunicationBlock & ValueSelection.Target) == ValueSelection.Target )
						{
							item_to_write.CommVariable.SetInt64Value(ValueSelection.Runtime, (Int64)iValue_Def, RuntimeValueAttributes.NowAndGood, ValueTransformation.FromDevice);
						}

						// WriteMask bits are forced on before encoding. Only the low 8 bits are
						// sent, as two '@'-offset nibbles, for example 0x21 becomes 'A' then 'B'.
						iValue_Def = iValue_Def | hwAddr.WriteMask;
						char lo = (char)( (iValue_Def & 0x0F) + (byte)'@');
						char hi = (char)(((iValue_Def & 0xF0) >> 4) + (byte)'@');

						m_WriteBuffer[iLength+0] = (byte)lo;
						m_WriteBuffer[iLength+1] = (byte)hi;
						m_WriteBuffer[iLength+2] = 0x40;		// "@"
						m_WriteBuffer[iLength+3] = 0x40;		// "@"

						iInOffset = 4;

						m_client_channel.LaunchDataTransmissionEvent( new TransmittedDataDescription("Writting value - Int64: '" + iValue_Def + "'") );
					}

					if ( item_to_write.CommVariable.UnderlyingType == typeof(DateTime) )	// Data i czas dla RSZ-Podrzędnej
					{
						RuntimeValueAttributes rvat;
						DateTime CurrTime = (DateTime)item_to_write.CommVariable.GetValue(ValueSelection.Target, out rvat, ValueTransformation.ToDevice);
						if ( (item_to_write.CommVariable.CommunicationBlock & ValueSelection.Target) == ValueSelection.Target )
						{
							item_to_write.CommVariable.SetValue(ValueSelection.Runtime, CurrTime, RuntimeValueAttributes.NowAndGood, ValueTransformation.FromDevice);
						}
						int iDayOfWeek = (int)CurrTime.DayOfWeek;

						// Day and month, four-digit year, weekday number written twice (Sunday is
						// 0 in DayOfWeek) and hour-minute, each group followed by " @"; the
						// payload length varies only if the year exceeds four digits.
						string sValue_Def = String.Format("{0:D2}{1:D2} @{2:D4} @--{3}{4} @{5:D2}{6:D2}",
									   CurrTime.Day, CurrTime.Month, CurrTime.Year, iDayOfWeek, iDayOfWeek, CurrTime.Hour, CurrTime.Minute);
						sValue_Def += " @---- @----";

						for ( int i = 0; i < sValue_Def.Length; i++)
						{
							m_WriteBuffer[iLength + i] = (byte)sValue_Def[i];
						}
						iInOffset = sValue_Def.Length;
					}
					
					// Types other than double, Int64 and DateTime add no payload, so only the
					// header and this terminator are sent.
					m_WriteBuffer[iLength+iInOffset] = 0x2F;		// "/" - koniec wiadomości

					string lTxed = "";
					// The log text is captured before EncodeBuffer changes the buffer in place.
					for ( int i = 0; i < iLength + iInOffset + 1; i++ )
					{
						lTxed += String.Format("{0}",(char)m_WriteBuffer[i]);
					}

					DateTime timestamp = DateTime.Now;
					m_client_channel.LaunchDataTransmissionEvent( new TransmittedDataDescription( String.Format("{0:D2}",timestamp.Second)
						+ ":" + String.Format("{0:D3}",timestamp.Millisecond) + " <- " + lTxed) );

					// The terminator is encoded and sent as well, hence the length + 1.
					EncodeBuffer(m_WriteBuffer,iLength+iInOffset+1);
				
					// Wysłanie wartości
					m_client_channel.ClearInput();
					// Unlike reads, this write is sent once with no retry and no echo check.
					m_client_channel.Write( m_WriteBuffer, 0, iLength+iInOffset+1);

					// Czytam odpowiedź
					int iToRead = m_client_channel.ReadBlock(m_ReadBuffer, 0, 1, m_readtimeout);

					if ( iToRead == 1 )
					{
						// Czytam pozostałe dane
						int iRead = 1;
						while ( iToRead > 0 && iRead < m_ReadBuffer.Length )
						{
							iToRead = m_client_channel.ReadBlock(m_ReadBuffer, iRead, 1, m_bytetimeout);
							iRead += iToRead;
						}

						Thread.Sleep(500);			// opóźnienie
						// The 500 ms pause keeps the device from receiving the next request at
						// once; reaching here means at least one reply byte arrived.
						return true;
					}
				}
			}
			else		// TPG
			{
				// Must run before the loop, which sends the contents of m_OutTpgArray.
				PrepareTpgOutData(item_to_write);
                
				// To send TPG
				for ( int i = 0; i < 8; i++ )
				{
					int iLength = BuildWriteTelegram(hwAddr,item_to_write.CommVariable.UnderlyingType,i);
					if ( iLength > 0 )
					{
						// Encoding happens on the copy in m_WriteBuffer, so m_OutTpgArray stays in
						// plain form for later writes.
						EncodeBuffer(m_WriteBuffer,iLength);
					
						// The reply is checked against the TPG read address for letter 'h' + i.
						if ( SendAndReceive(hwAddr, typeof(TPGValue), m_WriteBuffer, iLength, true, (byte)('h' + i)) <= 0 )
						{
							if ( OnCommunicationError != null ) OnCommunicationError(this,item_to_write);
							return false;
						}
					}
				}
			}
        
			return false;		// Operacja czytania zakończyła się niepowodzeniem
		}

		/// <summary>
		/// Rebuilds the schedule of every registered TPG item on the polled item's station from the
		/// eight telegrams in m_InTpgArray. It returns true whenever the polled item has an RSZ
		/// address, even if no TPG item matched.
		/// </summary>
		bool ParseAndUpdateTpg(UpdaterItem item_to_update)
		{
			// Znaleĺć tak naprawdę potencjalne TPG-i należące do tej stacji
			RSZHWAddress hwAddr = item_to_update.CommVariable.CommunicationParameters as RSZHWAddress;		// Nastawa
			if ( hwAddr != null )
			{
				for ( int i = 0; i < m_registered_items.Count; i++ )
				{
					if ( m_registered_items[i].CommVariable.UnderlyingType == typeof(TPGValue) )
					{
						RSZHWAddress TpgAddr = m_registered_items[i].CommVariable.CommunicationParameters as RSZHWAddress;
						if ( TpgAddr != null )
						{
							if ( TpgAddr.StationAddress == hwAddr.StationAddress )
							{
								// Day offset and count persist from one entry to the next, so an
								// entry whose day code is not listed reuses the previous entry's
								// days; with none before, it adds nothing.
								int iFunction  = 0;
								int iDayOffset = 0;
								int iDayCount  = 0;

								ArrayList itemArray = new ArrayList();

								for ( int iLetter = 0; iLetter < 8; iLetter++ )
								{
									// Each slot holds 16 entries of 10 bytes starting at offset 8;
									// the last starts at 158 and ends within the 168 bytes copied.
									for ( int iOffset = 8; iOffset < 8 + 10*16; iOffset += 10 )

									{
										// Two ASCII digits read as d0*8 + d0*2 + d1, that is d0*10
										// + d1; for example "12" gives function 12.
										iFunction = ((m_InTpgArray[iLetter][iOffset+0] & 0x0F) << 3) + ((m_InTpgArray[iLetter][iOffset+0] & 0x0F) << 1) +
												     (m_InTpgArray[iLetter][iOffset+1] & 0x0F);

										if ( iFunction == TpgAddr.Function )
										{
											byte dow = m_InTpgArray[iLetter][iOffset + 3];
											// '1' to '7' select a single day at offset 0 to 6. '0'
											// selects all seven days, '8' six from offset 0, '9'
											// five from 0, '<' five from 1, and '=' four from 1.
											switch ( (char)dow )
											{
												case '1': case '2': case '3': case '4': case '5': case '6': case '7':
													iDayOffset = (int)dow - (int)'1';
													iDayCount  = 1;
													break;
												case '0':
													iDayOffset = 0;
													iDayCount  = 7;
													break;
												case '8':
													iDayOffset = 0;
													iDayCount  = 6;
													break;
												case '9':
													iDayOffset = 0;
													iDayCount  = 5;
													break;
												case '<':
													iDayOffset = 1;
													iDayCount  = 5;
													break;
												case '=':
													iDayOffset = 1;
													iDayCount  = 4;
													break;
											}
										
											// Hour from bytes 5 and 6 and minute from bytes 7 and
											// 8, decoded the same way as the function number.
											int iH = ((m_InTpgArray[iLetter][iOffset+5] & 0x0F) << 3) + ((m_InTpgArray[iLetter][iOffset+5] & 0x0F) << 1)
												+ (m_InTpgArray[iLetter][iOffset+6] & 0x0F);
											int iM = ((m_InTpgArray[iLetter][iOffset+7] & 0x0F) << 3) + ((m_InTpgArray[iLetter][iOffset+7] & 0x0F) << 1)
												+ (m_InTpgArray[iLetter][iOffset+8] & 0x0F);

											// The switching value is the low nibble of byte 2; any
											// non-zero value also sets the boolean state.
											int iVal = m_InTpgArray[iLetter][iOffset+2] & 0x0F;
                                          
											if ( itemArray != null )
											{
												for ( int iAdd = 0; iAdd < iDayCount; iAdd++ )
												{
													try
													{
														// One entry is created per selected day, with the
														// TimeSpan's day part as the day offset; if the
														// constructor rejects the values, that day is logged
														// and skipped.
														TPGItem widget = new TPGItem(new TimeSpan(iDayOffset + iAdd, iH, iM, 0), TimeSpan.MinValue,
															(iVal != 0) ? true : false, (long)iVal, (double)iVal, iVal.ToString(), iVal);
														itemArray.Add(widget);
													}
													catch
													{
														m_client_channel.LaunchDataTransmissionEvent( new TransmittedDataDescription("Failed to set item in TPG, item '" + item_to_update.CommVariable.Name +
															"', value = " + (iDayOffset + iAdd).ToString() + "/" + iH + ":" + iM + ", function = " + iVal) );
													}
												}
											}
										}
									}
								}
                                
								if ( itemArray != null )
								{
									TPGItem [] items = new TPGItem[itemArray.Count];
									if ( items != null )
									{
										Array.Copy(itemArray.ToArray(),items,itemArray.Count);
										// The variable's runtime schedule is replaced as a whole,
										// so entries not found in this read disappear.
										TPGValue newValue = TPGValue.CreateWellDefined(items);
									
										TPGCommunicationVariable varTPG = m_registered_items[i].CommVariable as TPGCommunicationVariable;
										if ( varTPG != null )
										{
											varTPG.SetTPGValue( ValueSelection.Runtime, newValue, RuntimeValueAttributes.NowAndGood, ValueTransformation.FromDevice );
										}
									}
								}
							}
						}
					}
				}
				return true;
			}

			return false;
		}

		/// <summary>
		/// Copies the configured timeouts, then opens the channel. A missing parameter object or a
		/// ClientDataUpdateChannelException is reported through OnCommunicationError with a null
		/// item rather than thrown.
		/// </summary>
		public void InitDriver(IDriverInitializationData init_data)
		{
			if ( m_DriverParams != null )
			{
				m_readtimeout     = TimeSpan.FromMilliseconds(m_DriverParams.ReadTimeout);
				m_readtpgtimeout  = TimeSpan.FromMilliseconds(m_DriverParams.ReadTpgTimeout);
				m_bytetimeout 	  = TimeSpan.FromMilliseconds(m_DriverParams.ByteTimeout);
			}
			else
			{
				if ( OnCommunicationError != null ) OnCommunicationError(this,null);
			}

			try
			{
				m_client_channel.Open();
			}
			catch ( ClientDataUpdateChannelException )
			{
				if ( OnCommunicationError != null ) OnCommunicationError(this,null);
			}
		}

		public Guid DriverGuid
		{
			get
			{
				return DriverGUID;
			}
		}

		/// <summary>
		/// Always returns an empty array, since nothing is added to the list.
		/// </summary>
		public UpdaterItem[] GetRelatedItems(UpdaterItem item, ItemRelation relation)
		{
			ArrayList relatedItems = new ArrayList();

			RSZHWAddress addr = item.CommVariable.CommunicationParameters as RSZHWAddress;

			UpdaterItem[] returnItmes = new UpdaterItem[relatedItems.Count];

			relatedItems.CopyTo(returnItmes);
			return returnItmes;
		}

		/// <summary>
		/// Long and TPG reads iterate this list on every update, so it must be registered before
		/// polling starts.
		/// </summary>
		public void RegisterData(UpdaterItemsList items_list)
		{
			m_registered_items = items_list;
		}

		public void SpecialFunction(ISpecialFunctionInParameters in_params, out ISpecialFunctionOutParameters out_params)
		{
			// No special functions are provided; the out value is always null.
			out_params = null;
		}

		/// <summary>
		/// Safe to call before a channel was assigned; nothing happens then.
		/// </summary>
		public void StopDriver()
		{
			if ( m_client_channel != null )
			{
				m_client_channel.Close();
			}
		}

		public event CommunicationErrorDelegate OnCommunicationError;

		public void CreateCommunicationParameters(CommunicationVariable variable)
		{
			if (variable != null)
			{
				variable.CommunicationParameters = new RSZHWAddress();
			}
		}

		public IDataUpdateChannel AssociatedChannel
		{
			get
			{
				return m_client_channel;
			}
			set
			{
				// A null value also fails this test and raises the exception.
				if ( (value is IClientDataUpdateChannel) == false )
				{
					throw new ArgumentException("RSZ driver: Channel must implment IClientDataUpdateChannel");
				}
				else
				{
					m_client_channel = value as IClientDataUpdateChannel;
				}
			}
		}

		public IDriverParameters DriverParameters
		{
			get
			{
				return m_DriverParams;
			}
			set
			{
				// A parameter object of another type becomes null here. InitDriver then reports an
				// error, and partial long telegrams can no longer be checked.
				m_DriverParams = value as RSZDriverParameters;
			}
		}

		public string DriverDescription
		{
			get
			{
				return "RSZ - Serial";
			}
		}

		// Pozostałe metody
		public bool SupportsChannel(Guid channel_type_guid)
		{
			// Only this one channel type is accepted.
			if ( channel_type_guid == new Guid("2974506A-1C82-4423-ACA9-761A6629E2DE") )
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Replaces the parameters with fresh defaults and reads elements until the DriverParams
		/// end element. Unknown or empty elements are skipped. A value that fails to parse is
		/// ignored and keeps its default.
		/// </summary>
		public void LoadFromXML(XmlReader reader)
		{
			m_DriverParams = new RSZDriverParameters();
			if ( m_DriverParams != null )
			{
				while ( Auxiliary.ReadAndMoveToContent(reader) )
				{
					if ( reader.NodeType == XmlNodeType.Element && reader.IsEmptyElement == false )
					{
						switch ( reader.LocalName )
						{
							case "AllowPartialTelegrams":
								try
								{
									m_DriverParams.AllowPartialTelegrams = System.Xml.XmlConvert.ToBoolean(reader.ReadString());
								}
								catch { }
								break;
							case "ReadTimeout":
								try
								{
									m_DriverParams.ReadTimeout = System.Xml.XmlConvert.ToInt32(reader.ReadString());
								}
								catch { }
								break;
							case "ReadTpgTimeout":
								try
								{
									m_DriverParams.ReadTpgTimeout = System.Xml.XmlConvert.ToInt32(reader.ReadString());
								}
								catch { }
								break;
							case "ByteTimeout":
								try
								{
									m_DriverParams.ByteTimeout = System.Xml.XmlConvert.ToInt32(reader.ReadString());
								}
								catch { }
								break;
						}
					}
					// Reaching the enclosing end element ends the read, so sibling content after
					// it is left for the caller.
					if ( reader.LocalName == "DriverParams" && reader.NodeType == XmlNodeType.EndElement )
					{
						break;
					}
				}
			}
		}

		/// <summary>
		/// Writes the same four element names that LoadFromXML reads, creating default parameters
		/// first if none are set.
		/// </summary>
		public void SaveToXML(XmlWriter writer)
		{
			if ( m_DriverParams == null )
			{
				m_DriverParams = new RSZDriverParameters();
			}

			writer.WriteElementString("AllowPartialTelegrams", System.Xml.XmlConvert.ToString(m_DriverParams.AllowPartialTelegrams));
			writer.WriteElementString("ReadTimeout", System.Xml.XmlConvert.ToString(m_DriverParams.ReadTimeout));
			writer.WriteElementString("ReadTpgTimeout", System.Xml.XmlConvert.ToString(m_DriverParams.ReadTpgTimeout));
			writer.WriteElementString("ByteTimeout", System.Xml.XmlConvert.ToString(m_DriverParams.ByteTimeout));
		}

		public void LoadCommunicationParametersFromXML(CommunicationVariable variable, XmlReader comm_params_reader)
		{
			// A new address object is loaded completely before it replaces the variable's existing
			// parameters.
			RSZHWAddress address = new RSZHWAddress();
			address.LoadCommunicationParametersFromXML(comm_params_reader);
			variable.CommunicationParameters = address;
		}
	}
}
