/*
 * Reads one floating-point value per item from a meter by polling a client channel. UpdateItem
 * builds a fixed 16-byte request in m_WriteBuffer from the item's InmatHWAddress, writes it,
 * waits, reads the reply into m_ReadBuffer and passes it to ParseResponse, which checks the
 * checksum and a status byte before storing the value. Both buffers are instance state reused on
 * every call, so update calls on one instance must not overlap. A channel must be assigned through
 * AssociatedChannel before InitDriver or UpdateItem is called. Writing, XML driver settings and
 * special functions do nothing.
 */
using System;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Inmat
{
	public class InmatDriver : IClientUpdatesDriver
	{
		public RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDriverParameters CreateDriverParameters() => null;
		public void CancelAllAsyncOperations() { }
		public bool SupportsAsync => false;
		/// <summary>
		/// Runs the update synchronously on the caller's thread and returns an already completed
		/// task, which matches SupportsAsync being false.
		/// </summary>
		public System.Threading.Tasks.Task UpdateItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_update) { UpdateItem(item_to_update); return System.Threading.Tasks.Task.FromResult(true); }
		public System.Threading.Tasks.Task<bool> WriteItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_write) => System.Threading.Tasks.Task.FromResult(WriteItem(item_to_write));
		public string DefaultName => "inmatDriver";
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
		public System.Guid TypeId => DriverGUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
		public static readonly Guid DriverGUID = new Guid("2C6FCF70-B503-11DD-9A4D-AAE555D89593");

		IClientDataUpdateChannel m_ClientChannel;

		UpdaterItemsList m_RegisteredItems;

		/// <summary>
		/// Byte count that BuildReadTelegram always returns; it fills only indices 0 to 15 of the
		/// 500-byte buffer.
		/// </summary>
		const int requestTelegramLength = 16;
		private byte[] m_WriteBuffer;
		private byte[] m_ReadBuffer;

		/// <summary>
		/// With 3, at most four requests are sent per UpdateItem call.
		/// </summary>
		private const int attempsAfterError = 3;

		public InmatDriver()
		{

            m_ReadBuffer = new byte[500];
            m_WriteBuffer = new byte[500];
		}

		#region IDataUpdatingDriver Members

		public void UpdateItem(UpdaterItem item_to_update)
		{
            try
            {
                // The channel is opened here as well as in InitDriver, so a channel closed by
                // StopDriver or left shut by a failed InitDriver is reopened on the next poll.
                if (!m_ClientChannel.Opened)
                    m_ClientChannel.Open();

                // Items whose parameters are not an InmatHWAddress, including null parameters, are
                // skipped without raising the error event.
                InmatHWAddress inmat_comm_par = item_to_update.CommVariable.CommunicationParameters as InmatHWAddress;
                if (inmat_comm_par != null)
                {
                    Int32 tries_counter = 0;
                    bool response_ok = false;
                    do
                    {
                        tries_counter++;

                        // Discards leftover bytes so that the reply starts at index 0 of
                        // m_ReadBuffer, since ParseResponse reads its fields at fixed offsets.
                        m_ClientChannel.ClearInput();

                        Int32 buffer_length = 0;

                        Int32 rec_nbr = 0;
                     
                        buffer_length = BuildReadTelegram(inmat_comm_par);

                        m_ClientChannel.Write(m_WriteBuffer, 0, buffer_length);
                       

                        // wait until the end of transmission
                        System.Threading.Thread.Sleep(100);
                        rec_nbr = m_ClientChannel.Read(m_ReadBuffer, 0, m_ReadBuffer.Length);

                        response_ok = ParseResponse(item_to_update, rec_nbr);

                        // Pauses after every attempt, including a successful one.
                        System.Threading.Thread.Sleep(100);
                        // This check runs after parsing, so attempts 1 to 3 may be retried and the
                        // fourth attempt ends the call with the error event.
                        if (tries_counter > attempsAfterError)
                        {
                            if (OnCommunicationError != null)
                                OnCommunicationError(this, item_to_update);
                            return;
                        }

                    }
                    while (!response_ok);
                }


            }
            catch
            {
                // Any exception, including a failed Open or an unassigned channel, is reported
                // through the event instead of reaching the caller.
                if (OnCommunicationError != null)
                    OnCommunicationError(this, item_to_update);
            }
		}

		public bool WriteItem(UpdaterItem item_to_write)
		{
			return true;
		}

		public void InitDriver(IDriverInitializationData init_data)
		{
			try
			{
				// Only ClientDataUpdateChannelException becomes the error event, which is raised
				// with a null item; other exceptions reach the caller.
				m_ClientChannel.Open();
			}
			catch (ClientDataUpdateChannelException)
			{
				if (OnCommunicationError != null)
					OnCommunicationError(this, null);
			}
		}




		public Guid DriverGuid
		{
			get
			{
				return DriverGUID;
			}
		}

		public UpdaterItem[] GetRelatedItems(UpdaterItem item, ItemRelation relation)
		{
			return null;
		}

		public bool SupportsChannel(Guid channel_type_guid)
		{
			if (channel_type_guid == new Guid("2974506A-1C82-4423-ACA9-761A6629E2DE"))
				return true;
			return false;
		}

		public void RegisterData(UpdaterItemsList items_list)
		{
			m_RegisteredItems = items_list;
		}

		public void StopDriver()
		{
			if (m_ClientChannel != null)
				m_ClientChannel.Close();
		}

		public event CommunicationErrorDelegate OnCommunicationError;

		public void CreateCommunicationParameters(CommunicationVariable variable)
		{
			if (variable != null)
				variable.CommunicationParameters = new InmatHWAddress();
		}

		public IDataUpdateChannel AssociatedChannel
		{
			get
			{
				return m_ClientChannel;
			}
			set
			{
				// A null value also fails this test, so the channel can't be cleared through this
				// setter.
				if ((value is IClientDataUpdateChannel) == false)
					throw new ArgumentException("Inmat driver: Channel must implment IClientDataUpdateChannel");

				m_ClientChannel = value as IClientDataUpdateChannel;
			}
		}

		#endregion

		#region IDriver Members


		public void SpecialFunction(ISpecialFunctionInParameters in_params, out ISpecialFunctionOutParameters out_params)
		{
			out_params = null;
		}

		public string DriverDescription
		{
			get
			{
				return "Inmat meter";
			}
		}

		public IDriverParameters DriverParameters
		{
			get
			{
				return null;
			}
			set
			{
			}
		}

		public void LoadFromXML(XmlReader reader)
		{
		}

		public void SaveToXML(XmlWriter writer)
		{
		}

		public void LoadCommunicationParametersFromXML(CommunicationVariable variable, XmlReader comm_params_reader)
		{
			// A fresh address replaces whatever parameters the variable held.
			InmatHWAddress new_hw_addr = new InmatHWAddress();
			new_hw_addr.LoadCommunicationParametersFromXML(comm_params_reader);
			variable.CommunicationParameters = new_hw_addr;
		}

		#endregion

		/// <summary>
		/// Bytes 4 and 5 take only the low byte of the destination and source addresses, so values
		/// above 255 are truncated.
		/// </summary>
		private Int32 BuildReadTelegram(InmatHWAddress hw_addr)
		{
			m_WriteBuffer[0] = 0x68;
			m_WriteBuffer[1] = 0x0A;
			m_WriteBuffer[2] = 0x0A;
			m_WriteBuffer[3] = 0x68;

			m_WriteBuffer[4] = (byte) (hw_addr.DestinationAddress );
			m_WriteBuffer[5] = (byte) (hw_addr.SourceAddress );
			m_WriteBuffer[6] = 0x4D;
			m_WriteBuffer[7] = 0x03;

			// The offset goes low byte first: a ValueOffset of 0x1234 gives byte 8 = 0x34 and byte
			// 9 = 0x12, and bits above 16 are dropped.
			m_WriteBuffer[8] = (byte)(hw_addr.ValueOffset & 0xFF); ;
			m_WriteBuffer[9] = (byte)((hw_addr.ValueOffset >> 8) & 0xFF); 

			m_WriteBuffer[10] = 0;
			m_WriteBuffer[11] = 0;

			m_WriteBuffer[12] = 4;
			m_WriteBuffer[13] = 0;

			// The checksum covers bytes 4 through 13, which is everything after the four leading
			// bytes and before the checksum itself.
			m_WriteBuffer[14] = CalculateFCS(m_WriteBuffer, 14);
			m_WriteBuffer[15] = (Byte)(0x16);





			return requestTelegramLength;
		}

		/// <summary>
		/// Expects the reply to be in m_ReadBuffer already, with length bytes received; the
		/// checksum sits second-to-last, and the value is the four bytes at indices 8 to 11.
		/// </summary>
		public bool ParseResponse(UpdaterItem itemToUpdate, Int32 length)
		{
			if (length == 0)
				return false;

			// A reply whose checksum doesn't match returns false, which makes UpdateItem retry.
			if (CalculateFCS(m_ReadBuffer, length-2) != m_ReadBuffer[length-2])
				return false;


			// Test of HRR 
			if (m_ReadBuffer[7] != 0x83)
				return false;

			CommunicationVariable comm_var = itemToUpdate.CommVariable;

			Byte[] buf1 = new byte[4];
			// Bytes 8 to 11 arrive low byte first, so copying them straight on a little-endian
			// host and reversed otherwise makes BitConverter decode the same IEEE single either
			// way.
			if (BitConverter.IsLittleEndian == true)
			{
				buf1[0] = m_ReadBuffer[8];  
				buf1[1] = m_ReadBuffer[9];  
				buf1[2] = m_ReadBuffer[10]; 
				buf1[3] = m_ReadBuffer[11]; 
			}
			else
			{
				buf1[3] = m_ReadBuffer[8];  
				buf1[2] = m_ReadBuffer[9];  
				buf1[1] = m_ReadBuffer[10]; 
				buf1[0] = m_ReadBuffer[11]; 
			}


			Single tmpVal = BitConverter.ToSingle(buf1, 0);
					   



			// Stores the value in the first value slot, marked current and good, converted from
			// physical to internal units.
			comm_var.SetDoubleValue(ValueSelection.First,
				  (Double)tmpVal,
					 RuntimeValueAttributes.NowAndGood,
					 ValueTransformation.PhysicalToInternal);


			return true;
		}



		/// <summary>
		/// Sums buffer[4] up to buffer[offset-1] and folds the carry back in: a sum of 421 gives
		/// 421 % 256 = 165 plus 421 / 256 = 1, so 166. The cast keeps only the low byte if the
		/// folded result exceeds 255.
		/// </summary>
		private Byte CalculateFCS(Byte[] buffer, Int32 offset)
		{
			//sum of the bytes starting with the destination address (including) to the data before FCS byte
			long sum_of_bytes = 0;
			for (int i = 4; i < offset; i++)
				sum_of_bytes = sum_of_bytes + buffer[i];

			Byte fcs = (byte)((sum_of_bytes % 256 + sum_of_bytes / 256));

			return fcs;

		}
	}
}
