using System;
using System.Collections.Generic;
using System.Text;

using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using System.Xml;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Strike
{
   /// <summary>
   /// Class StrikeUpdateDriver.
   /// </summary>
   public class StrikeUpdateDriver : IDataUpdatingDriver,IClientUpdatesDriver 
   {
       public RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDriverParameters CreateDriverParameters() => null;
       public void CancelAllAsyncOperations() { }
       public bool SupportsAsync => false;
       public System.Threading.Tasks.Task UpdateItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_update) { UpdateItem(item_to_update); return System.Threading.Tasks.Task.FromResult(true); }
       public System.Threading.Tasks.Task<bool> WriteItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_write) => System.Threading.Tasks.Task.FromResult(WriteItem(item_to_write));
       public string DefaultName => "strikeUpdateDriver";
       public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
       public System.Guid TypeId => DriverGUID;
       public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);

      /// <summary>
      /// The driver GUID
      /// </summary>
      public static readonly Guid DriverGUID = new Guid("78e3346b-3ce2-4316-a646-66528cdca344");
      // local variables
      /// <summary>
      /// The m_ client channel
      /// </summary>
      IClientDataUpdateChannel m_ClientChannel;

      /// <summary>
      /// The m_ registered items
      /// </summary>
      UpdaterItemsList m_RegisteredItems;

      /// <summary>
      /// The com buffer
      /// </summary>
      byte[] m_WriteBuffer;

      /// <summary>
      /// The m_ read buffer
      /// </summary>
      byte[] m_ReadBuffer;

      /// <summary>
      /// Initializes a new instance of the <see cref="StrikeUpdateDriver" /> class.
      /// </summary>
      public StrikeUpdateDriver()
      {
         m_WriteBuffer  = new byte[256];
         m_ReadBuffer = new byte[256];
      }

      /// <summary>
      /// Climacells the update item.
      /// </summary>
      /// <param name="itemToUpdate">The item to update.</param>
      /// <returns><c>true</c> if there was error , <c>false</c> otherwise.</returns>
      public bool Climacell_UpdateItem(UpdaterItem itemToUpdate)
      {

         bool error_in_communication = false;
                
         StrikeHWAddress adr = (StrikeHWAddress)itemToUpdate.CommVariable.CommunicationParameters;


         // Nothing is sent for a ClimaCell. The driver waits up to 3 s for a 12-byte frame that
         // the device sends by itself.
         int bytes_read = m_ClientChannel.ReadBlock(m_ReadBuffer, 0, 12, TimeSpan.FromMilliseconds(3000));

         if (bytes_read == 12)
         {
            if (!Climacell_CheckCRCAndParseResponse(m_ReadBuffer, bytes_read))
            {
               error_in_communication = true;
               // Drop whatever is still buffered after a bad checksum so the next read starts on a
               // fresh frame.
               m_ClientChannel.ClearInput();
            }
         }
         else
         {
            error_in_communication = true;
         }

         if (error_in_communication)
         {
            // After a failed read, every registered item whose quality has the Uncertain flag is
            // marked Good | OutOfService.
            for (int df = 0; df < m_RegisteredItems.Count; df++)
            {

               UpdaterItem item = m_RegisteredItems[df];
               if ((item.CommVariable.GetValueData(ValueSelection.MainValue).Quality & ValueQuality.Uncertain) == ValueQuality.Uncertain)
               {
                  m_RegisteredItems[df].CommVariable.SetValueData
                     (ValueSelection.MainValue, new RuntimeValueAttributes(DateTime.UtcNow, ValueQuality.Good | ValueQuality.OutOfService));
               }
            }
         }

         return false;
      }

      /// <summary>
      /// Climacells the check CRC and parse response.
      /// </summary>
      /// <param name="buffer">The buffer.</param>
      /// <param name="len">The len.</param>
      /// <returns>bool.</returns>
      private bool Climacell_CheckCRCAndParseResponse(byte[] buffer, int len)
      {
         // The checksum is the 8-bit sum of bytes 1 to len-2, wrapping at 256; byte 0 is not
         // included and the last byte carries the checksum. For example, bytes 0x80 and 0x90 sum
         // to 0x110, which gives 0x10.
         byte CRC = 0;
         for (int i = 1; i < len - 1; i++)
         {
            CRC += buffer[i];
         }

         if (buffer[len - 1] == CRC)
         {
            Climacell_ParseResponse();
            return true;
         }
         m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(string.Format("Bad CRC - expected: '{0}'  in frame '{1}' ", CRC, buffer[len - 1])));
         return false;
      }

      /// <summary>
      /// Climacells the parse response.
      /// </summary>
      private void Climacell_ParseResponse()
      {
         // One frame carries every ClimaCell value, so all registered items are refreshed, not
         // only the one being updated.
         for (int i = 0; i < m_RegisteredItems.Count; i++)
         {
            CommunicationVariable com_vars = m_RegisteredItems[i].CommVariable;
            StrikeHWAddress address = (StrikeHWAddress)com_vars.CommunicationParameters;


            // The raw value is an unsigned 16-bit little-endian number at Offset. For example,
            // bytes 0x34 0x12 give 0x1234 = 4660, and with K = 0.1 the result is 466.0.
            double value = GetInt16ValueFromBuffer(m_ReadBuffer, address.Offset, address.Length) * address.K;

            com_vars.SetDoubleValue(ValueSelection.MainValue, value, RuntimeValueAttributes.NowAndGood, ValueTransformation.Direct);

         }
      }

      /// <summary>
      /// Kuhners the update item.
      /// </summary>
      /// <param name="itemToUpdate">The item to update.</param>
      /// <returns><c>true</c> if ther ewas error , <c>false</c> otherwise.</returns>
      public bool Kuhner_UpdateItem(UpdaterItem itemToUpdate)
      {
         StrikeHWAddress adr = itemToUpdate.CommVariable.CommunicationParameters as StrikeHWAddress;
         // Discard stale bytes so the reply read below belongs to this request.
         m_ClientChannel.ClearInput();

         int i = 0;
         // set up request
         for (i = 0; i < adr.KuhnerVarType.Length; i++)
         {
            // Each query character is cast to one byte, so characters above 0xFF lose their high
            // bits. The query must fit in the 256-byte write buffer.
            m_WriteBuffer[i] = (byte)adr.KuhnerVarType[i];
         }
         m_ClientChannel.ClearInput();
         m_ClientChannel.Write(m_WriteBuffer, 0, adr.KuhnerVarType.Length);
   
         // read respond
         int bytes_read = m_ClientChannel.ReadBlock(m_ReadBuffer, 0, 13, TimeSpan.FromMilliseconds(1500));

         if (bytes_read != 13)
            return true;

         Kuhner_ParseResponse(m_ReadBuffer, adr.KuhnerVarType);

         return false;
      }

      /// <summary>
      /// Kuhners the parse response.
      /// </summary>
      /// <param name="buffer">The buffer.</param>
      /// <param name="kuhnerVarType">Type of the kuhner variable.</param>
      public void Kuhner_ParseResponse(byte[] buffer, string kuhnerVarType)
      {
         for (int i = 0; i < m_RegisteredItems.Count; i++)
         {
            CommunicationVariable com_vars = m_RegisteredItems[i].CommVariable;
            StrikeHWAddress adr = (StrikeHWAddress)com_vars.CommunicationParameters;

            // Only variables that share this query code take their values from this reply.
            if (adr.KuhnerVarType == kuhnerVarType)
            {

               string val_as_string = Encoding.ASCII.GetString(buffer, adr.Offset, adr.Length);

               // The field is ASCII hexadecimal. For example, "01F4" gives 500, and with K = 0.1
               // the result is 50.0. Text that is not hex throws, and UpdateItem catches and
               // reports it.
               double value = (double)Convert.ToInt64(val_as_string, 16) * adr.K;

               com_vars.SetDoubleValue(ValueSelection.MainValue, value, RuntimeValueAttributes.NowAndGood, ValueTransformation.Direct);


            }
         }

      }

      /// <summary>
      /// Strikes the update item.
      /// </summary>
      /// <param name="itemToUpdate">The item to update.</param>
      /// <returns><c>true</c> if there was error , <c>false</c> otherwise.</returns>
      private bool Strike_UpdateItem(UpdaterItem itemToUpdate)
      {
         StrikeHWAddress adr = (StrikeHWAddress)itemToUpdate.CommVariable.CommunicationParameters;


         // read respond
         m_ClientChannel.ClearInput();

         // A Strike frame is 27 bytes, read with a 5 s timeout and no request sent; stale input is
         // cleared first so the read starts at a new frame.
         int bytes_read = m_ClientChannel.ReadBlock(m_ReadBuffer, 0, 27, TimeSpan.FromMilliseconds(5000));


         bool error_in_communication = false;

         if (bytes_read == 27)
         {
            if (!Strike_CheckCRCAndParseResponse(m_ReadBuffer, bytes_read))
            {
               for (int i = 0; i < m_ReadBuffer.Length; i++)
               {
                  if (m_ReadBuffer[i] == '@' && m_ReadBuffer[i + 1] == 'R' && m_ReadBuffer[i + 2] == 'D')
                  {
                     for (int j = i; j < 27; j++)
                     {
                        m_ReadBuffer[j - i] = m_ReadBuffer[j];
                     }
                     m_ClientChannel.ReadBlock(m_ReadBuffer, 27 - i, i, TimeSpan.FromMilliseconds(100));
                  }
               }

               if (!Strike_CheckCRCAndParseResponse(m_ReadBuffer, bytes_read))
               {
                  error_in_communication = true;
               }
            }
         }
         else
            error_in_communication = true;

         return error_in_communication;
      
      }

      /// <summary>
      /// Strikes the parse response.
      /// </summary>
      /// <param name="receivedLength">Length of the received.</param>
      private void Strike_ParseResponse(int receivedLength)
      {
         for (int i = 0; i < m_RegisteredItems.Count; i++)
         {
            CommunicationVariable com_vars = m_RegisteredItems[i].CommVariable;
            StrikeHWAddress address = (StrikeHWAddress)com_vars.CommunicationParameters;

            // The strict less-than means a field must end before the last received byte; a field
            // that fails the test is skipped silently.
            if (address.Offset + address.Length < receivedLength)
            {
               int value = GetIntFromASCIIByteArray(m_ReadBuffer, address.Offset, address.Length);
               com_vars.SetInt64Value(ValueSelection.MainValue, (long)value, RuntimeValueAttributes.NowAndGood, ValueTransformation.Direct);
            }
         }
      }

      /// <summary>
      /// Strikes the check CRC and parse response.
      /// </summary>
      /// <param name="buffer">The buffer.</param>
      /// <param name="len">The len.</param>
      /// <returns><c>true</c> if CRC is Ok , <c>false</c> otherwise.</returns>
      private bool Strike_CheckCRCAndParseResponse(byte[] buffer, int len)
      {
         // The checksum is the XOR of bytes 0 to len-5, compared with two ASCII hex characters at
         // len-4 and len-3. For a 27-byte frame, that is the XOR of bytes 0 to 22 checked against
         // bytes 23 and 24; the final two bytes are not covered.
         byte CRC = 0;
         int i;
         for (i = 0; i < len - 4; i++)
         {
            CRC ^= buffer[i];
         }

         string crc_str = Encoding.ASCII.GetString(buffer, len - 4, 2);
         // Non-hex characters make byte.Parse throw, and UpdateItem catches and reports the
         // exception.
         byte received_crc = byte.Parse(crc_str, System.Globalization.NumberStyles.HexNumber);

         if (CRC == received_crc)
         {
            Strike_ParseResponse(len);
            return true;
         }

         return false;
      }

      /// <summary>
      /// Gets the int from ASCII byte array.
      /// </summary>
      /// <param name="buffer">The buffer.</param>
      /// <param name="offset">The offset.</param>
      /// <param name="len">The len.</param>
      /// <returns>System.Int32.</returns>
      private int GetIntFromASCIIByteArray(byte[] buffer, int offset, int len)
      {
         // Any parse failure returns 0, which cannot be told apart from a real zero reading.
         int value = 0;

         try
         {
            // get sub buffer
            string v = Encoding.ASCII.GetString(buffer, offset, len);
            value = XmlConvert.ToInt32(v);
         }
         catch { };

         return value;
      }


      /// <summary>
      /// Gets the int16 value from buffer.
      /// </summary>
      /// <param name="buffer">The buffer.</param>
      /// <param name="offset">The offset.</param>
      /// <param name="len">The len.</param>
      /// <returns>System.Int32.</returns>
      /// <exception cref="System.ArgumentException">Cannot parse Int16 value from ComBuffer - overflow.</exception>
      private int GetInt16ValueFromBuffer(byte[] buffer, int offset, int len)
      {
         int value = 0;
         // Requires offset + len to be below the buffer size (256); two bytes are always read
         // whatever len is.
         if (offset + len >= buffer.Length)
         {
            throw new ArgumentException("Cannot parse Int16 value from ComBuffer - overflow.");
         }

         value = buffer[offset] | (buffer[offset + 1] << 8);

         return value;
      }


      #region IDataUpdatingDriver Members

      /// <summary>
      /// Updates the item.
      /// </summary>
      /// <param name="itemToUpdate">The item to update.</param>
      public void UpdateItem(UpdaterItem itemToUpdate)
      {
         // Any exception from the device-specific paths is logged on the channel and raised
         // through OnCommunicationError instead of propagating to the caller.
         try
         {
            StrikeHWAddress adr = (StrikeHWAddress)itemToUpdate.CommVariable.CommunicationParameters;
            // A DeviceType that matches no case leaves this true, so it is reported as an error.
            bool error_in_communication = true;

            switch (adr.DeviceType)
            {
               case DeviceType.ClimaCell:
                  error_in_communication = Climacell_UpdateItem(itemToUpdate);
                  break;

               case DeviceType.Kuhner:
                  error_in_communication = Kuhner_UpdateItem(itemToUpdate);
                  break;

               case DeviceType.Strike:
                  error_in_communication = Strike_UpdateItem(itemToUpdate);
                  break;
            };

            if (error_in_communication && m_OnCommunicationError != null)
            {
               m_OnCommunicationError(this, itemToUpdate);
            }
         }
         catch (Exception ex)
         {
            m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("UpdateItem fault: {0}", ex.Message)));
            if (m_OnCommunicationError != null)
            {
               m_OnCommunicationError(this, itemToUpdate);
            }
         }

      }

      /// <summary>
      /// Writes the item.
      /// </summary>
      /// <param name="item_to_write">The item_to_write.</param>
      /// <returns>bool.</returns>
      public bool WriteItem(UpdaterItem item_to_write)
      {
         return false;
      }

      /// <summary>
      /// Inits the driver.
      /// </summary>
      /// <param name="init_data">The init_data.</param>
      public void InitDriver(IDriverInitializationData init_data)
      {
         try
         {
            // A failure to open is reported through OnCommunicationError with a null item, because
            // no item is involved yet.
            m_ClientChannel.Open();
         }
         catch (ClientDataUpdateChannelException)
         {
            if (m_OnCommunicationError != null)
            {
               m_OnCommunicationError(this, null);
            }
         }
      }

      /// <summary>
      /// Gets the driver GUID.
      /// </summary>
      /// <value>The driver GUID.</value>
      public Guid DriverGuid
      {
         get { return DriverGUID; }
      }


      /// <summary>
      /// Gets the related items.
      /// </summary>
      /// <param name="item">The item.</param>
      /// <param name="relation">The relation.</param>
      /// <returns>UpdaterItem[].</returns>
      public UpdaterItem[] GetRelatedItems(UpdaterItem item, ItemRelation relation)
      {
         // All registered items are returned whatever the relation, since one reply can refresh
         // every variable.
         UpdaterItem[] items_to_return = new UpdaterItem[m_RegisteredItems.Count];
         for (int i = 0; i < items_to_return.Length; i++)
            items_to_return[i] = m_RegisteredItems[i];

         return items_to_return;
      }

      /// <summary>
      /// Registers the data.
      /// </summary>
      /// <param name="items_list">The items_list.</param>
      public void RegisterData(UpdaterItemsList items_list)
      {
         m_RegisteredItems = items_list;
      }

      /// <summary>
      /// Specials the function.
      /// </summary>
      /// <param name="in_params">The in_params.</param>
      /// <param name="out_params">The out_params.</param>
      public void SpecialFunction(ISpecialFunctionInParameters in_params, out ISpecialFunctionOutParameters out_params)
      {
         out_params = null;
      }

      /// <summary>
      /// Stops the driver.
      /// </summary>
      public void StopDriver()
      {

         if (m_ClientChannel != null)
            m_ClientChannel.Close();
      }

      /// <summary>
      /// The on communication error
      /// </summary>
      CommunicationErrorDelegate	m_OnCommunicationError;

      /// <summary>
      /// Occurs when [on communication error].
      /// </summary>
      public event CommunicationErrorDelegate OnCommunicationError
      {
         add
         {
            // Locking makes combining with the shared delegate atomic when handlers are added from
            // several threads.
            lock(this)
               m_OnCommunicationError=(CommunicationErrorDelegate)Delegate.Combine(m_OnCommunicationError, value);
         }
         remove
         {
            lock(this)
               m_OnCommunicationError=(CommunicationErrorDelegate)Delegate.Remove(m_OnCommunicationError, value);
         }
      }
    

      #endregion

      #region CreateCommunicationParameters Members

      /// <summary>
      /// Creates the communication parameters.
      /// </summary>
      /// <param name="variable">The variable.</param>
      public void CreateCommunicationParameters(CommunicationVariable variable)
      {
         // A null variable is ignored.
         if (variable != null)
            variable.CommunicationParameters = new StrikeHWAddress();
      }

      #endregion

      #region IClientUpdatesDriver Members

      /// <summary>
      /// Saves to XML.
      /// </summary>
      /// <param name="writer">The writer.</param>
      public void SaveToXML(XmlWriter writer)
      {
      }

      #endregion



      /// <summary>
      /// Gets or sets the connection which will be used.
      /// </summary>
      /// <value>The associated channel.</value>
      public IDataUpdateChannel AssociatedChannel
      {
         get
         {
            return m_ClientChannel;
         }
         set
         {
            // Only client channels can be used, because the driver needs ReadBlock, Write and
            // ClearInput.
            if (!(value is IClientDataUpdateChannel))
               throw new ArgumentException("Striker driver: Channel must implement IClientDataUpdateChannel");

            m_ClientChannel = (value as IClientDataUpdateChannel);
         }
      }


	  /// <summary>
	  /// Gets the driver parameters.
	  /// </summary>
	  /// <value>The driver parameters.</value>
      public IDriverParameters DriverParameters
      {
         get { return null; }
         set { }
      }


	  /// <summary>
	  /// Gets the driver description.
	  /// </summary>
	  /// <value>The driver description.</value>
      public string DriverDescription
      {
         get { return "Strike 2000 - Serial"; }
      }


	  /// <summary>
	  /// Supportses the channel.
	  /// </summary>
	  /// <param name="channel_type_guid">The channel_type_guid.</param>
	  /// <returns><c>true</c> if the channel is supported , <c>false</c> otherwise.</returns>
      public bool SupportsChannel(Guid channel_type_guid)
      {
         return channel_type_guid == new Guid("2974506A-1C82-4423-ACA9-761A6629E2DE");
      }
      #region IClientUpdatesDriver Members

		/// <summary>
		/// Loads from XML.
		/// </summary>
		/// <param name="reader">The reader.</param>
      public void LoadFromXML(XmlReader reader)
      {
      }

      #endregion

      #region IClientUpdatesDriver Members

	  /// <summary>
	  /// Loads the communication parameters from XML.
	  /// </summary>
	  /// <param name="variable">The variable.</param>
	  /// <param name="comm_params_reader">The comm_params_reader.</param>
      public void LoadCommunicationParametersFromXML(CommunicationVariable variable, XmlReader comm_params_reader)
      {
         StrikeHWAddress address = new StrikeHWAddress();
         address.LoadCommunicationParametersFromXML(comm_params_reader);
         // The parameters are attached only after loading finishes, so the variable never holds a
         // half-filled address.
         variable.CommunicationParameters = address;

      }

      #endregion
   }
}
