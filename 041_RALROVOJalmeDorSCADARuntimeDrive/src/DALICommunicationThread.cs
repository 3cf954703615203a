/*
 * Drives a DALI converter over a Modbus TCP channel from one background thread. Start launches
 * Execute, which on each pass reconnects or sends an idle heartbeat, then handles one item: a
 * queued write if there is one, otherwise the next entry in the read-only list. Each command goes
 * out as a preparation request to registers 5–7 and an execution request to register 4. Register 4
 * is then polled until it reads zero or the timeout passes. All requests share one write buffer,
 * one read buffer and one transaction counter. Any Modbus failure marks every registered variable
 * as failed, and a later success restores the write-type ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using RALROVO.EvaluationEngine;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.DALI
{
	class DALICommunicationThread
	{
		/// <summary>
		/// Bytes after the MBAP in a write-multiple request: unit id, function, start address (2),
		/// quantity (2) and byte count, so register data starts at offset 13.
		/// </summary>
		const int		WriteMultipleModbusHeaderLength	= 7;
		/// <summary>
		/// A read-multiple request has no byte count, so its part after the MBAP ends at offset 11.
		/// </summary>
		const int		ReadMultipleModbusHeaderLength	= 6;
		/// <summary>
		/// Transaction id (2), protocol id (2) and length (2); the length field counts only the
		/// bytes after these six.
		/// </summary>
		const int		MBAPLength						= 6;

		/// <summary>
		/// Compared in ConnectIfNotConnected: after more than 5 idle seconds a heartbeat request is
		/// sent.
		/// </summary>
		DateTime					m_LastSocketWrite			= DateTime.UtcNow;
		/// <summary>
		/// Sent in bytes 0–1 of every request and compared with bytes 0–1 of the reply.
		/// </summary>
		int							m_CurrentMBAPCounter = 0;
		/// <summary>
		/// Round-robin cursor into m_ReadOnlyCommandList; it always points to the next entry to
		/// try.
		/// </summary>
		int							m_ReadOnlyListNextPosition = 0;
		byte[]						m_WriteBuffer = new byte[256];
		byte[]						m_ReadBuffer = new byte[256];
		Object						m_QueueLock = new object();
		Queue<UpdaterItem>			m_WriteCommandQueue = new Queue<UpdaterItem>();
		List<UpdaterItem>			m_ReadOnlyCommandList = new List<UpdaterItem>();
		bool						m_ForceWriteLastValue = false;
		IVariable					m_ForceWriteVariable = null;

		volatile bool					m_Running = false;
		/// <summary>
		/// Writes taken since the last read turn; GetItemToWrite allows five in a row before a read
		/// gets a turn.
		/// </summary>
		int								m_WriteInRowCount = 0;
		/// <summary>
		/// Mirrors the outcome of the most recent Modbus exchange; while set, queued writes are
		/// held and only reads are attempted.
		/// </summary>
		volatile bool					m_ConverterCommunicationError = false;
		Thread							m_CommThread = null;
		DALIDriverParams				m_DriverParameters = null;
		IClientDataUpdateChannel		m_ClientChannel = null;
		UpdaterItemsList				m_RegisteredItems = null;

		#region Public Properties
		public IVariable ForceWriteVariable
		{
			get { return m_ForceWriteVariable; }
			set { m_ForceWriteVariable = value; }
		}

		public DALIDriverParams DriverParameters
		{
			set
			{
				m_DriverParameters = value;
			}
		}

		public IClientDataUpdateChannel ClientChannel
		{
			get { return m_ClientChannel; }
			set
			{
				m_ClientChannel = value;
			}
		}
		public UpdaterItemsList RegisteredItems
		{
			get { return m_RegisteredItems; }
			set
			{
				m_RegisteredItems = value;
			}
		}
		#endregion

		public void InitReadOnlyCommandList()
		{
			m_ReadOnlyCommandList.Clear();
		}

		public void AddReadOnlyCommand(UpdaterItem updaterItem)
		{
			m_ReadOnlyCommandList.Add(updaterItem);
		}

		/// <summary>
		/// An item already in the queue is not added again, except for
		/// WriteOnlyRisingEdgeSenseBuffered, where every call adds another entry.
		/// </summary>
		public void EnqueueCommand(UpdaterItem updaterItem, DALIVariableType variableType)
		{
			lock (m_QueueLock)
			{
				if (m_WriteCommandQueue.Contains(updaterItem) && variableType != DALIVariableType.WriteOnlyRisingEdgeSenseBuffered)
					return;
				m_WriteCommandQueue.Enqueue(updaterItem);
			}
		}

		/// <summary>
		/// Captures the current force-write value before the thread starts, so only later changes
		/// trigger CheckForceWrite.
		/// </summary>
		public void Start()
		{
			m_ReadOnlyListNextPosition = 0;
			lock (m_QueueLock)
			{
				m_WriteCommandQueue.Clear();
			}
			m_ConverterCommunicationError = false;
			m_Running = true;

			if (m_ForceWriteVariable != null)
				m_ForceWriteLastValue = m_ForceWriteVariable.GetBoolValue();

			m_CommThread = new Thread(Execute);
			m_CommThread.Start();
		}

		/// <summary>
		/// Join waits for the running pass to finish, including any sleep or Modbus timeout in
		/// progress.
		/// </summary>
		public void Stop()
		{
			m_Running = false;
			m_CommThread.Join();
		}

		void Execute()
		{
			while (m_Running)
			{
				try
				{
					CheckForceWrite();

					// A failed connect skips the pass; ConnectIfNotConnected has already waited 1
					// s, which paces the retries.
					if (!ConnectIfNotConnected())
						continue;

					UpdaterItem		updaterItem = null;
					// While in error, reads act as probes: a successful exchange clears the flag
					// through HandleModbusErrors and lets writes flow again.
					if (!m_ConverterCommunicationError)
						updaterItem = GetItemToWrite();

					if (updaterItem == null)
						updaterItem = GetItemToRead();

					if (updaterItem == null)
					{
						Thread.Sleep(200);
						continue;
					}

					ProcessOneCommand(updaterItem);
					// Pause between commands, so the loop performs at most one command per pass.
					Thread.Sleep(80);
				}
				catch (System.Net.Sockets.SocketException)
				{
					// Closing the channel makes the next pass go through ConnectIfNotConnected and
					// reopen it.
					if (m_ClientChannel.Opened)
						m_ClientChannel.Close();
				}
				catch (Exception e)
				{
					m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Exception in DALI communication thread." + e.StackTrace));
				}
			}
		}

		/// <summary>
		/// Any change of the force-write variable, in either direction, enqueues every registered
		/// WriteOnly item so its current value is sent again.
		/// </summary>
		void CheckForceWrite()
		{
			if (m_ForceWriteVariable != null)
			{
				Boolean		ForceWrite = m_ForceWriteVariable.GetBoolValue();

				if (ForceWrite != m_ForceWriteLastValue)
				{
					m_ForceWriteLastValue = true;
							
					for (int i = 0; i < m_RegisteredItems.Count; i++)
					{
						CommunicationVariable commVar = m_RegisteredItems[i].CommVariable;
						if (commVar != null)
						{
							DALIHWAddress hwAddress = commVar.CommunicationParameters as DALIHWAddress;
							if (hwAddress != null && hwAddress.VariableType == DALIVariableType.WriteOnly)
								EnqueueCommand(m_RegisteredItems[i], DALIVariableType.WriteOnly);
						}
					}
				}
				m_ForceWriteLastValue = ForceWrite;
			}
		}

		 /// <summary>
		 /// With read items present, the sixth consecutive call returns null so a read runs, and
		 /// GetItemToRead resets the count; with an empty read list, writes are never held back.
		 /// </summary>
		 UpdaterItem GetItemToWrite()
		{
			UpdaterItem		retVal = null;

			lock (m_QueueLock)
			{
				if (m_WriteCommandQueue.Count != 0)
				{
					if (m_WriteInRowCount < 5 || m_ReadOnlyCommandList.Count == 0)
					{
						m_WriteInRowCount++;
						retVal = m_WriteCommandQueue.Dequeue();
					}
				}
			}
			return retVal;
		}

		/// <summary>
		/// Entries whose CommunicationBlock has bit 0 set are skipped. Example with three entries
		/// and the cursor at 1, where entry 1 has the bit: entries 2 and then 0 are tried, and the
		/// first usable one is returned with the cursor placed after it. If all entries have the
		/// bit set, the search ends back at 1 and returns null.
		/// </summary>
		UpdaterItem GetItemToRead()
		{
			if (m_ReadOnlyCommandList.Count == 0)
				return null;

			UpdaterItem retVal = null;
			if (((uint)m_ReadOnlyCommandList[m_ReadOnlyListNextPosition].CommVariable.CommunicationBlock & 0x0001) != 0x0001)
			{
				retVal = m_ReadOnlyCommandList[m_ReadOnlyListNextPosition];
				m_ReadOnlyListNextPosition = (m_ReadOnlyListNextPosition + 1) % m_ReadOnlyCommandList.Count;
				m_WriteInRowCount = 0;
			}
			else
			{
				int i = m_ReadOnlyListNextPosition;
				do
				{
					i = (i + 1) % m_ReadOnlyCommandList.Count;
					if (((uint)m_ReadOnlyCommandList[i].CommVariable.CommunicationBlock & 0x0001) != 0x0001)
					{
						retVal = m_ReadOnlyCommandList[i];
						m_ReadOnlyListNextPosition = (i + 1) % m_ReadOnlyCommandList.Count;
						m_WriteInRowCount = 0;
						break;
					}
				} while (m_ReadOnlyListNextPosition != i);
			}
			if (retVal == null)
				m_WriteInRowCount = 0;
			return retVal;
		}

		/// <summary>
		/// Returns false only when opening the channel fails; that failure also counts as a Modbus
		/// error for every registered variable.
		/// </summary>
		bool ConnectIfNotConnected()
		{
			if (!m_ClientChannel.Opened)
			{
				m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Establishing new TCP connection"));
				Thread.Sleep(1000);
				try
				{
					m_ClientChannel.Open();
				}
				catch (Exception)
				{
					m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Establishing failed."));
					HandleModbusErrors(true);
					return false;
				}
			}
			else if ((DateTime.UtcNow - m_LastSocketWrite).TotalSeconds > 5)
			{
				m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("No communication for 5 seconds. Sending heart beat packet."));
				// The heartbeat reuses the execution request; its success or failure goes through
				// HandleModbusErrors like any other exchange.
				SendCommandExecutionRequest();
				m_LastSocketWrite = DateTime.UtcNow;
			}

			return true;
		}

		/// <summary>
		/// Reads the last poll reply, where registers 4–7 occupy bytes 9–16. Byte 13 must be 0x55,
		/// otherwise its value is reported and false is returned. The value is byte 14, or for
		/// ReadOnly_16 bytes 14 and 15 big-endian: 0x01 and 0x2C give 300.
		/// </summary>
		bool ParseDALIResponse(CommunicationVariable commVar, DALIHWAddress hwAddress)
		{
			if (m_ReadBuffer[13] != 0x55)
			{
				if (m_ClientChannel.PortMonitorActive)
					m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("Error: Code = {0}", m_ReadBuffer[13])));
				return false;
			}
			
			UInt16		retVal = m_ReadBuffer[14];
			if (hwAddress.VariableType == DALIVariableType.ReadOnly_16)
				retVal = (UInt16) ((retVal <<8 ) | (m_ReadBuffer[15]));
			
			commVar.SetInt64Value(ValueSelection.Most, (Int64)retVal, RuntimeValueAttributes.NowAndGood, ValueTransformation.FromDevice);

			if (m_ClientChannel.PortMonitorActive)
				m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("Value = {0}", retVal)));
			return true;
		}

		/// <summary>
		/// Runs prepare, execute and wait in that order, stopping at the first failure. Send
		/// failures have already been handled by HandleModbusErrors, so only a wait timeout sets
		/// quality here. Only read types are parsed; writes end after the wait.
		/// </summary>
		void ProcessOneCommand(UpdaterItem updaterItem)
		{
			CommunicationVariable		commVar = updaterItem.CommVariable;
			DALIHWAddress				hwAddress = updaterItem.CommVariable.CommunicationParameters as DALIHWAddress;

			m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(
				String.Format("=========  New commad : VarName = {0} Command no. = {1} address = {2} addressType = {3} varType = {4} ",
				commVar.Name, hwAddress.CommandNumber, hwAddress.Address, hwAddress.AddressType.ToString(), hwAddress.VariableType.ToString())));

			m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Prepare command to block 0"));
			if (!SendCommandPreparationRequest(hwAddress, updaterItem.CommVariable))
				return;

			m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Execute command"));
			if (!SendCommandExecutionRequest())
				return;

			m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Wait for response"));
			if (!WaitForDALIResponse(commVar))
			{
				// When the converter error is set, HandleModbusErrors has already marked every
				// variable, so no timeout quality is applied on top.
				if (!m_ConverterCommunicationError)
				{
					if (hwAddress.VariableType == DALIVariableType.ReadOnly_8 || hwAddress.VariableType == DALIVariableType.ReadOnly_16)
						commVar.SetValueData(ValueSelection.Most, new RuntimeValueAttributes(DateTime.UtcNow, ValueQuality.CommunicationFailure));
					else
						commVar.SetValueData(ValueSelection.Most, new RuntimeValueAttributes(DateTime.UtcNow, ValueQuality.Overflow));
					
					m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Error : DALI command timeout"));
				}
				return;
			}

			if (hwAddress.VariableType == DALIVariableType.ReadOnly_8 || hwAddress.VariableType == DALIVariableType.ReadOnly_16)
			{
				m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Parse DALI response"));
				if (!ParseDALIResponse(commVar, hwAddress))
					commVar.SetValueData(ValueSelection.Most, new RuntimeValueAttributes(DateTime.UtcNow, ValueQuality.CommunicationFailure));
			}
		}

		/// <summary>
		/// Sleeps DelayBeforeCommandExecutionCheck before each poll and loops while register 4
		/// (bytes 9–10) is nonzero. The timeout check follows each poll, so a poll completing past
		/// CommandExecutionTimeout returns false even if register 4 is zero. With the defaults of
		/// 200 ms and 5000 ms, that allows roughly 25 polls.
		/// </summary>
		bool WaitForDALIResponse(CommunicationVariable commVar)
		{
			DateTime		tStart = DateTime.Now;
			do
			{
				Thread.Sleep(m_DriverParameters.DelayBeforeCommandExecutionCheck);

				if (!SendCheckCommandExecutionRequest())
					return false;

				TimeSpan	span = DateTime.Now.Subtract(tStart);
				if (span.TotalMilliseconds > m_DriverParameters.CommandExecutionTimeout.TotalMilliseconds)
					return false;

			} while (m_ReadBuffer[9] != 0 || m_ReadBuffer[10] != 0);

			return true;
		}

		bool SendCheckCommandExecutionRequest()
		{
			// Function 3, starting at register 4, four registers: the reply fills bytes 9–16,
			// which both the wait loop and ParseDALIResponse read.
			PrepareModbusHeader_ReadMultiple(3, 4, 4);

			int		requestLength = CreateMBAP(ReadMultipleModbusHeaderLength);

			if (!SendModbusRequestAndCheckResponse(requestLength))
				return false;

			return true;
		}

		/// <summary>
		/// Writes registers 5–7: the address byte at 13, the command or arc level at 14, and zeros
		/// at 15–18.
		/// </summary>
		bool SendCommandPreparationRequest(DALIHWAddress hwAddress, CommunicationVariable commVar)
		{
			PrepareModbusHeader_WriteMultiple(16, 5, 3, 6);

			m_WriteBuffer[13] = GetConvertedAddress(hwAddress.Address, hwAddress.AddressType);

			if (hwAddress.AddressType == DALIAddressType.DirectArcPowerControl)
			{
				RuntimeValueAttributes	valueAttrs;
				Int64 val = commVar.GetInt64(ValueSelection.Requested, out valueAttrs, ValueTransformation.ToDevice);
				// Clamped to 0–254, so 300 is sent as 254 and -5 as 0.
				if (val < 0) 
					val = 0;
				if (val > 254)
					val = 254;
				m_WriteBuffer[14] = (byte)val;
			}
			else
				
				m_WriteBuffer[14] = GetConvertedCommmand(hwAddress.CommandNumber, commVar);


			// Zeroed on every request so bytes left by earlier frames are never sent.
			m_WriteBuffer[15] = 0;
			m_WriteBuffer[16] = 0;
			m_WriteBuffer[17] = 0;
			m_WriteBuffer[18] = 0;

			int		requestLength = CreateMBAP(WriteMultipleModbusHeaderLength + MBAPLength);

			if (!SendModbusRequestAndCheckResponse(requestLength))
				return false;

			return true;
		}

		bool SendCommandExecutionRequest()
		{
			// Writes 0x0001 to register 4; WaitForDALIResponse then waits for that register to
			// return to zero.
			PrepareModbusHeader_WriteMultiple(16, 4, 1, 2);

			m_WriteBuffer[13] = 0x00;
			m_WriteBuffer[14] = 0x01;

			int		requestLength = CreateMBAP(MBAPLength + WriteMultipleModbusHeaderLength - 4);

			if (!SendModbusRequestAndCheckResponse(requestLength))
				return false;
			
			return true;
		}

		/// <summary>
		/// Command 16 carries a level in its low nibble. A requested value of 7 gives 16|7 = 23,
		/// and 18 gives 16|2 = 18 because only the low four bits are kept. Every other command
		/// number is sent unchanged.
		/// </summary>
		byte GetConvertedCommmand(byte commandNo, CommunicationVariable commVar)
		{
			switch (commandNo)
			{
				case 16 :
					RuntimeValueAttributes	valueAttrs;
					byte	dimLevel = (byte) (commVar.GetInt64(ValueSelection.Requested, out valueAttrs, ValueTransformation.ToDevice) & 0x0F);
					return (byte) (commandNo | dimLevel);

				default :
					return commandNo;
			}
		}

		/// <summary>
		/// Group, Broadcast and DirectArcPowerControl shift address−1 left by one. Broadcast also
		/// sets bit 0, so address 1 gives 0x01. Group sets bits 0 and 7, so address 3 gives 0x85.
		/// DirectArcPowerControl adds nothing, so address 5 gives 0x08. Any other type gives 0xFF.
		/// </summary>
		byte GetConvertedAddress(byte address, DALIAddressType addressType)
		{
			byte	retVal = 0;
			if (addressType == DALIAddressType.Group || addressType == DALIAddressType.Broadcast || addressType == DALIAddressType.DirectArcPowerControl)
			{
				retVal = (byte)(((address -1)) << 1);
				if (addressType == DALIAddressType.Broadcast)
					retVal |= 0x01;
				if (addressType == DALIAddressType.Group)
				{
					retVal |= 0x01;
					retVal |= 0x80;
				}
			}
			else
				retVal = 0xFF;

			return retVal;
		}

		/// <summary>
		/// Takes the byte count after the MBAP and returns the full frame length: 13 for the
		/// preparation request gives 19, and 9 for the execution request gives 15.
		/// </summary>
		int CreateMBAP(int dataLenght)
		{
			InsertNewMBAPCounterToWriteBuffer();
			m_WriteBuffer[2] = 0x00;
			m_WriteBuffer[3] = 0x00;
			m_WriteBuffer[4] = (byte)((dataLenght >> 8) & 0xFF);
			m_WriteBuffer[5] = (byte)(dataLenght & 0xFF);
			return dataLenght + MBAPLength;
		}

		/// <summary>
		/// The counter runs up to 65534 and then wraps: 65534+1 becomes 0.
		/// </summary>
		void InsertNewMBAPCounterToWriteBuffer()
		{
			m_CurrentMBAPCounter++;
			m_CurrentMBAPCounter = m_CurrentMBAPCounter % 65535;
			m_WriteBuffer[0] = (byte)((m_CurrentMBAPCounter >> 8) & 0xFF);
			m_WriteBuffer[1] = (byte)(m_CurrentMBAPCounter & 0xFF);
		}

		void PrepareModbusHeader_WriteMultiple(byte function, UInt16 startingAddress, UInt16 quantity, byte byteCount)
		{
			m_WriteBuffer[6] = 1; // Unit id
			m_WriteBuffer[7] = function;
			m_WriteBuffer[8] = (byte) (startingAddress >>8 & 0xFF);
			m_WriteBuffer[9] = (byte) (startingAddress & 0xFF);
			m_WriteBuffer[10] = (byte) ((quantity >> 8) & 0xFF);
			m_WriteBuffer[11] = (byte) (quantity & 0xFF);
			m_WriteBuffer[12] = byteCount; 
		}

		void PrepareModbusHeader_ReadMultiple(byte function, UInt16 startingAddress, UInt16 quantity)
		{
			m_WriteBuffer[6] = 1; // Unit id
			m_WriteBuffer[7] = function;
			m_WriteBuffer[8] = (byte) ((startingAddress >> 8) & 0xFF);
			m_WriteBuffer[9] = (byte) (startingAddress & 0xFF);
			m_WriteBuffer[10] = (byte) ((quantity >> 8) & 0xFF);
			m_WriteBuffer[11] = (byte) (quantity & 0xFF);
		}

        /// <summary>
        /// Resends the whole request until a reply passes all checks or ModbusResponseTimeout has
        /// elapsed since the first attempt. Each ReadBlock also waits up to that timeout, so one
        /// call can last longer. A reply passes when the full MBAP arrives and its declared length
        /// fits the 250 bytes after it. The body must also be read completely, have a function byte
        /// below 0x80 and echo the current transaction id.
        /// </summary>
        bool SendModbusRequestAndCheckResponse(int requestLength)
        {
            bool commError = true;

            DateTime tStart = DateTime.UtcNow;

			// okrem toho aj check mbap a exception code
            do  // pokus v prípade nemodbusového výnimočného stavu
            {
				// Drops stale bytes, such as a late reply to an earlier attempt, before writing.
				m_ClientChannel.ClearInput();
				if (requestLength > 0)
					m_LastSocketWrite = DateTime.UtcNow;

				m_ClientChannel.Write(m_WriteBuffer, 0, requestLength);

                int readBlockLength = m_ClientChannel.ReadBlock(m_ReadBuffer, 0, MBAPLength, m_DriverParameters.ModbusResponseTimeout);

                if (readBlockLength == MBAPLength)
                {
                    UInt16 expectedBlockLength = (UInt16)((m_ReadBuffer[4] << 8) | (m_ReadBuffer[5]));
                    // A declared length larger than the buffer space is treated as a failed read
                    // rather than overrunning m_ReadBuffer.
                    if (expectedBlockLength <= m_ReadBuffer.Length - MBAPLength)
                        readBlockLength = m_ClientChannel.ReadBlock(m_ReadBuffer, MBAPLength, expectedBlockLength, m_DriverParameters.ModbusResponseTimeout);
                    else
                        readBlockLength = 0;

                    if (readBlockLength == expectedBlockLength  && m_ReadBuffer[7] < 0x80)
					{
						commError = false;
					}
					else if (m_ClientChannel.PortMonitorActive)
                        m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(
							String.Format("SendModbusRequestAndCheckResponse: Bad response length or modbus exception code in response ExpectedResponseLength = {0} ResponseLength = {1} ExceptionCodeBuff[7] = {2}", 
											expectedBlockLength, readBlockLength, m_ReadBuffer[7])));

					int		readMBAPCounter = m_ReadBuffer[0] << 8 | m_ReadBuffer[1];
					if (m_CurrentMBAPCounter != readMBAPCounter)
					{
						if (m_ClientChannel.PortMonitorActive)
							m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(
								String.Format("SendModbusRequestAndCheckResponse: MBAPError CurrentCounter = {0} BufferCounter = {1}", m_CurrentMBAPCounter, readMBAPCounter)));

						// Advances the id so the retry can be told apart from the reply that did
						// not match.
						InsertNewMBAPCounterToWriteBuffer();
						commError = true;
					}
                }
				else if (m_ClientChannel.PortMonitorActive)
					m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(
						String.Format("SendModbusRequestAndCheckResponse: Cannot read MBAP ReadBufferLength = {0}", readBlockLength)));

				if (commError == false)
                    break;

				DateTime tActual = DateTime.UtcNow;
				TimeSpan span = tActual.Subtract(tStart);
				if (span.TotalMilliseconds >= m_DriverParameters.ModbusResponseTimeout.TotalMilliseconds)
					break;

			} while (true);

			HandleModbusErrors(commError);
			return !commError;
        }

		/// <summary>
		/// On a move from error to success, write-type variables (WriteOnly, Undefined,
		/// WriteOnlyRisingEdgeSenseBuffered) get good quality back; read types wait for their next
		/// read. On every failure, all registered variables are marked CommunicationFailure.
		/// </summary>
		void HandleModbusErrors(bool commError)
		{
			if (m_ConverterCommunicationError && !commError)
			{
				m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Restore after TCP connection error"));
				for (int i = 0; i < m_RegisteredItems.Count; i++)
				{
					CommunicationVariable commVar = m_RegisteredItems[i].CommVariable;
					DALIHWAddress		  hwAddress = commVar.CommunicationParameters as DALIHWAddress;

					if (hwAddress.VariableType == DALIVariableType.WriteOnly ||
						hwAddress.VariableType == DALIVariableType.Undefined ||
						hwAddress.VariableType == DALIVariableType.WriteOnlyRisingEdgeSenseBuffered)
						m_RegisteredItems[i].CommVariable.SetValueData(ValueSelection.Most, RuntimeValueAttributes.NowAndGood);
				}
			}

			if (commError)
			{
				m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Error : TCP modbus (connection or bad MBAP)"));

				for (int i = 0; i < m_RegisteredItems.Count; i++)
					m_RegisteredItems[i].CommVariable.SetValueData(ValueSelection.Most, new RuntimeValueAttributes(DateTime.UtcNow, ValueQuality.CommunicationFailure));
			}

			// Stored so the next call can detect recovery, and so Execute holds writes while it is
			// true.
			m_ConverterCommunicationError = commError;
		}

	}
}
