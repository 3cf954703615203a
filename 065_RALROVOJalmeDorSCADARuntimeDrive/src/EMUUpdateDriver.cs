/*
 * Polls metering devices over a client update channel: a caller sets AssociatedChannel, supplies
 * parameters through DriverParameters or LoadFromXML, calls RegisterData and InitDriver, and then
 * calls UpdateItem once per item. UpdateItem sends a sign-on request at the initial baud rate and
 * reads a header line ending in LF. It may then send an acknowledge and switch to the fast baud
 * rate, after which ReadResponse collects the reply up to the ETX (0x03) character. UpdateValues
 * splits that text into identifier and value fields and writes every registered variable on the
 * polled station whose VariableID appears, not only the requested one. The write and read buffers
 * are instance fields reused by every exchange without locking, so two exchanges on one instance
 * would overwrite each other's bytes.
 */
using System;
using System.Collections;
using System.Text;
using System.Threading;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.IEC62056 {
   //*******************************************************************
   public class EMUUpdateDriver: IClientUpdatesDriver, IDataUpdatingDriver {
       /// <summary>
       /// Does nothing, because every operation runs synchronously on the caller's thread.
       /// </summary>
       public void CancelAllAsyncOperations() { }
       public bool SupportsAsync => false;
       /// <summary>
       /// Runs the blocking UpdateItem to completion on the calling thread and then returns an
       /// already completed task, so awaiting it does not free the caller during serial I/O.
       /// </summary>
       public System.Threading.Tasks.Task UpdateItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_update) { UpdateItem(item_to_update); return System.Threading.Tasks.Task.FromResult(true); }
       public System.Threading.Tasks.Task<bool> WriteItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_write) => System.Threading.Tasks.Task.FromResult(WriteItem(item_to_write));
       public RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDriverParameters CreateDriverParameters() => new EMUDriverParams();
       public string DefaultName => "eMUUpdateDriver";
       /// <summary>
       /// Reading and writing pass LoadFromXML and SaveToXML as callbacks, so the persisted
       /// parameters are the child elements those two methods handle.
       /// </summary>
       public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
       public System.Guid TypeId => DriverGUID;
       public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
      private IClientDataUpdateChannel        m_client_channel = null;
      public  static readonly Guid DriverGUID = new Guid("B95A4550-A488-4ed1-8E95-DE77B9C09144");
      /// <summary>
      /// A value field ends at the first of these characters, so the field '001234.5*kWh)' gives
      /// '001234.5'.
      /// </summary>
      private static readonly char[] m_value_delimiters = new char[] { ')', '*','#' };
      /// <summary>
      /// These defaults apply until InitDriver copies ReadTimeout and ByteTimeout from the
      /// parameters; the first bounds the wait for the first byte of a reply, and the second bounds
      /// the gap between later bytes.
      /// </summary>
      private TimeSpan                        m_ReadTimeout    = TimeSpan.FromMilliseconds(10000);
      private TimeSpan                        m_ByteTimeout    = TimeSpan.FromMilliseconds(2000);

      /// <summary>
      /// Set by RegisterData and searched by UpdateValues and GetRelatedItems, so it must be set
      /// before either of them runs.
      /// </summary>
      private UpdaterItemsList                m_registered_items = null;
      /// <summary>
      /// 256 bytes for outgoing data; the optical-head wake-up uses 45 of them, and the request and
      /// the acknowledge use only the start.
      /// </summary>
      private byte[]                          m_write_buffer = null;
      /// <summary>
      /// 8 KB receive buffer, which BuildRequest also uses as scratch for the ASCII address;
      /// ReadResponse gives up when a telegram fills it.
      /// </summary>
      private byte[]                          m_read_buffer = null;

      /// <summary>
      /// Null until DriverParameters, LoadFromXML, InitDriver or SaveToXML sets it; UpdateItem and
      /// the read paths dereference it without a check.
      /// </summary>
      private EMUDriverParams m_driver_params = null;

      //***************************************************************
      public EMUUpdateDriver() {
         m_write_buffer = new byte[256];
         m_read_buffer = new byte[1024*8];
      }

      //***************************************************************
      public bool WriteItem(UpdaterItem item_to_write) {
         // Writing to a device is not supported, so callers always get false.
         return false;
      }

      //***************************************************************
      public bool OpticalHeadUpdate(EMUHWAddress emu_address) {
         // True means the values were not updated, which is how UpdateItem reads it; it stays true
         // when no reply arrives within ReadTimeout or when ReadResponse fails.
         bool ret_val = true;

         // Forty zero bytes go out ahead of the sign-on request '/?!' CR LF, 45 bytes in all, at
         // the initial baud rate.
         for (int i = 0; i < 40; ++i) m_write_buffer[i] = 0;
         m_write_buffer[40] = (byte) '/';
         m_write_buffer[41] = (byte) '?';
         m_write_buffer[42] = (byte) '!';
         m_write_buffer[43] = (byte) 13;
         m_write_buffer[44] = (byte) 10;

         m_client_channel.IoControl(ClientUpdateChannelIoControlCode.QUERY,m_driver_params.InitialBaudRate);         
         m_client_channel.Write(m_write_buffer,0,45);
         
         if (m_client_channel.WaitForData(m_ReadTimeout)) {
            int bytes_read = 0;
            DateTime start_time = DateTime.UtcNow;
            // The header loop also stops after 10 seconds in total, or when ByteTimeout passes
            // with no data.
            do {
               // Bytes are read one at a time so that the LF ending the header is seen at once;
               // the channel switches to the fast baud rate right after it, without sending an
               // acknowledge.
               bytes_read += m_client_channel.Read(m_read_buffer,bytes_read,1);
               if (m_read_buffer[bytes_read - 1] == 10) {
                  m_client_channel.IoControl(ClientUpdateChannelIoControlCode.QUERY,m_driver_params.FastBaudRate);         
                  break;
               }
               
               if (bytes_read >= m_read_buffer.Length) break;
               
            }while(((DateTime.UtcNow - start_time).TotalSeconds < 10) && m_client_channel.WaitForData(m_ByteTimeout));
         
            if (bytes_read > 0) {
               // A header that does not end in LF means no baud switch took place; the method
               // pauses for ErrorPause milliseconds and ends this attempt.
               if (m_read_buffer[bytes_read - 1] != 10) {
                  if (m_client_channel.PortMonitorActive) m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Error: Incorrect header. Missing end of line character."));
                  Thread.Sleep(m_driver_params.ErrorPause);
                  return false;
               }

               if (m_client_channel.PortMonitorActive) m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Receiving response"));

               StringBuilder rcv_data_builder = new StringBuilder();
               bool tel_rec;
               if (ReadResponse(rcv_data_builder,out tel_rec)) {
                  // When the two baud rates differ, ReadResponse leaves the STX in the text, so a
                  // leading 0x02 is removed before parsing.
                  if (rcv_data_builder[0] == 0x02) rcv_data_builder.Remove(0,1);
                  // The result of UpdateValues becomes the return value, so a telegram without the
                  // requested VariableID counts as a failed attempt.
                  ret_val = UpdateValues(rcv_data_builder,emu_address);
                  Thread.Sleep(m_driver_params.PauseBetweenTelegrams);
               }
            }  
         }

         return ret_val;
      }
      
      //***************************************************************
      private bool UpdateValues(StringBuilder sb, EMUHWAddress emu_addr) {

         // Becomes true when a matched value fails to parse as a number; the dash fallback below
         // can set it back to false.
         bool not_updated = false;
         // Records whether the requested item's VariableID produced a value; without that value
         // the telegram counts as not updated, even when other variables were written.
         bool tel_with_reqId_received = false;
         String[] tel_strings;
         // With the optical head, both CR LF and ')' split the text, so '1.8.0(12.5*kWh)' CR LF
         // gives the piece '1.8.0(12.5*kWh', and empty pieces are dropped.
         if (m_driver_params.UseOpticalHead) {
            String telegram_str = sb.ToString();
            String[] delimiters = {"\r\n", ")"};
            tel_strings = telegram_str.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
         }
         else {
            // Otherwise each LF-separated line is split only on '(', so the value field keeps its
            // ')' and any CR, and the delimiter search below cuts them off.
            tel_strings = sb.ToString().Split( new char[]{'\n'});
         }
         for (int i = 0;i < tel_strings.Length;++i) {
            string[] vid_vals;
            if (m_driver_params.UseOpticalHead) {
               vid_vals = tel_strings[i].Split(new char[] { '(','&' });
            }
            else {
               vid_vals = tel_strings[i].Split( new char[]{'('});
            }
           
            // Lines without '(' carry no value and are skipped.
            if (vid_vals.Length > 1) {
               // Every value written from this telegram is stamped as current and good.
               RuntimeValueAttributes val_attributes = RuntimeValueAttributes.NowAndGood;

               for (int j = 0;j < m_registered_items.Count;j++) {
                  CommunicationVariable var = m_registered_items[j].CommVariable;
                  if (var == null) continue;
                  EMUHWAddress emu_address = var.CommunicationParameters as EMUHWAddress;
                  if (emu_address == null) continue;
                  // Only variables on the polled station are considered, so a variable on another
                  // station with the same VariableID is left alone.
                  if (emu_address.StationNumber != emu_addr.StationNumber) continue;

                  if (emu_address.VariableID == vid_vals[0]) { //Found VID
                     // VariableOrder selects a field by index, and index 0 is the identifier
                     // itself; for '1.8.0(12.5*kWh', order 1 selects '12.5*kWh'.
                     if (emu_address.VariableOrder < vid_vals.Length) {
                        String value = String.Empty;
                        try {
                           int place_order = emu_address.VariableOrder;
                           // With no delimiter present, the optical-head path takes the whole
                           // field, while on the other path Substring(0, -1) throws and control
                           // lands in the catch.
                           int value_separate_pos = vid_vals[place_order].IndexOfAny(m_value_delimiters);
                           if (m_driver_params.UseOpticalHead && value_separate_pos == -1) {
                              value_separate_pos = vid_vals[place_order].Length;
                           }
                           value = vid_vals[place_order].Substring(0,value_separate_pos);

                           if (m_client_channel.PortMonitorActive) 
                              m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Updating items - '" 
                                 + var.Name + "', VID - " + vid_vals[0] + ", value - " + value));
                           
                           // XmlConvert parses by invariant rules, so the decimal separator must
                           // be '.', and a value such as '1,5' goes to the catch.
                           var.SetDoubleValue(ValueSelection.Raw,XmlConvert.ToDouble(value),val_attributes,ValueTransformation.Scaled);
                           // Only a value for the requested identifier marks the telegram as
                           // answering the request.
                           if (emu_address.VariableID == emu_addr.VariableID) {
                              tel_with_reqId_received = true;
                           }
                        }
                        catch {
                           not_updated = true;
                           // If the value is dash (for example: '-' or '--' or '---') then convert value to double 0
                           bool is_dashes = true;
                           // Dots count as well as dashes, so '-.-' also becomes 0; an empty
                           // value, as left by a failed Substring, stays a failure.
                           value = value.Trim();
                           for (int iq = 0; iq < value.Length; iq++) {
                              if (value[iq] != '-' && value[iq] != '.') {
                                 is_dashes = false;
                                 break;
                              }
                           }
                           if (is_dashes && value.Length > 0) {
                              if (m_client_channel.PortMonitorActive)
                                 m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Updating items - '"
                                    + var.Name + "', VID - " + vid_vals[0] + ", value (transformed from error state) - 0"));
                              var.SetDoubleValue(ValueSelection.Raw, 0, val_attributes, ValueTransformation.Scaled);
                              not_updated = false;
                           }
                           // Moves on to the next registered variable for the same line.
                           continue;
                        }
                     }
                     else {
                        // An order beyond the fields present is only reported on the port monitor
                        // and does not mark the telegram as failed.
                        if (m_client_channel.PortMonitorActive) 
                           m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Updating items - '" 
                              + var.Name + "', VID - " + vid_vals[0] + " !!! invalid variable order !!!"));
                     }
                  }
               }
            }
         }
       
         // True means failure to the callers: a parse failure that was not cleared, or no value
         // for the requested VariableID.
         return not_updated | !tel_with_reqId_received ;
      }
      
      //***************************************************************
      private bool ReadResponse(StringBuilder sb, out bool whole_telegram_received) {
         bool start_received = false;
         whole_telegram_received = false;
         int start_ind = 0;

         // With a single baud rate, the start of the reply has not been found yet, so up to 10
         // block reads search for STX (0x02); when the rates differ, the STX is treated as data
         // and left for the caller to strip.
         if (m_driver_params.InitialBaudRate == m_driver_params.FastBaudRate) {
            for (int j = 0;j < 10 && !start_received;j++) {
               if (!m_client_channel.WaitForData(m_ReadTimeout)) {
                  break;
               }
               int bytes_read = m_client_channel.Read(m_read_buffer,0,m_read_buffer.Length);
               for (int i = 0;i < bytes_read;i++) {
                  if (m_read_buffer[i] == 0x02) {
                     // The bytes after the STX move to the buffer start, and start_ind becomes
                     // their count; for 5 bytes read with the STX at index 1, it is 3.
                     start_ind = bytes_read - i - 1;
                     Array.Copy(m_read_buffer,i+1,m_read_buffer,0,start_ind);
                     start_received = true;
                     break;
                  }
               }
            }
         }
         else {
            start_received = true;
         }
         if (!start_received) {
            // No start character received
            if (m_client_channel.PortMonitorActive) m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("No start received !"));
            return false;
         }

         // Bytes already moved after the STX are scanned once before any further read.
         bool pending = start_ind > 0;
         // The loop ends with false when ByteTimeout passes with no data.
         while (pending || m_client_channel.WaitForData(m_ByteTimeout)) {
            // Each read appends after the bytes collected so far.
            int bytes_read = pending ? 0 : m_client_channel.Read(m_read_buffer,start_ind,m_read_buffer.Length-start_ind);
            if (bytes_read > 0 || pending) {
               pending = false;
               start_ind += bytes_read;
               bool end_received = false;
               int i = start_ind - 1;
               // The search runs backward from the newest byte for ETX (0x03), so the whole
               // collected text is rescanned after every read.
               for (i = start_ind-1;i >= 0;--i) {
                  if (m_read_buffer[i] == 0x03) {
                     end_received = true;
                     break;
                  }
               }
               if (end_received) {
                  // The ETX position becomes the text length; a further Read refills the buffer
                  // from that position, and only the bytes before the ETX are appended as ASCII.
                  start_ind = i;
                  bytes_read = m_client_channel.Read(m_read_buffer,start_ind,m_read_buffer.Length-start_ind);
                  // If the ETX sits at index 0 or 1, nothing is appended, yet the method still
                  // reports a whole telegram.
                  if (start_ind > 1) sb.Append(Encoding.ASCII.GetString(m_read_buffer,0,start_ind));
                  whole_telegram_received = true;
                  
                  return true;
               }
            }
            // A full buffer with no ETX stops the loop, and the method returns false.
            if (start_ind >= m_read_buffer.Length) {
               // Telegram too long
               break;
            }
            // The 50 ms pause lets more bytes arrive before the next WaitForData.
            Thread.Sleep(50);
         }
         return false;
      }
      //***************************************************************
      private int BuildRequest(EMUHWAddress emu_address) {
         // Builds '/?', the address, '!' and CR LF, with the '!' before the address when
         // AddressPosition is false; station '12345678' with AddressPosition true gives 13 bytes.
         int write_bytes = 0;
         m_write_buffer[write_bytes++] = (byte) 0x2F;// "/"
         m_write_buffer[write_bytes++] = (byte) 0x3f;// "?"
         if (!emu_address.AddressPosition) {
            m_write_buffer[write_bytes++] = (byte)0x21;	    // "!"
         }

         string addr = emu_address.StationNumber;
         // A three-character station number gets the fixed four-character prefix, so '123' is sent
         // as seven characters.
         if (addr.Length == 3) addr = "FECE" + addr; // Corrector addresses

         // The address is ASCII-encoded into the read buffer and then copied byte by byte after
         // the prefix.
         Encoding.ASCII.GetBytes(addr,0,addr.Length,m_read_buffer,0);
         for (int i = 0; i < addr.Length; ++i) {
            m_write_buffer[write_bytes++] = (byte)m_read_buffer[i];
         }

         if (emu_address.AddressPosition) {
            m_write_buffer[write_bytes++] = (byte)0x21;	    // "!"
         }
         m_write_buffer[write_bytes++] = (byte)13;		 // CR
         m_write_buffer[write_bytes++] = (byte)10;		 // LF

         // Returns the request length, which UpdateItem passes to Write.
         return write_bytes;
      }

      #region IDataUpdatingDriver Members
      
      //***************************************************************
      public void UpdateItem(UpdaterItem item_to_update) {
         
         // A closed channel is reopened after a 2-second pause; an open failure is swallowed, and
         // the code below still runs.
         if (!m_client_channel.Opened) {
            Thread.Sleep(2000);
            try {
               m_client_channel.Open();
            }
            catch (ClientDataUpdateChannelException) {
            }
         }

         CommunicationVariable comm_var = item_to_update.CommVariable;
         if (comm_var != null) {
            // Starts as a failure, so an item whose parameters are not an EMUHWAddress is reported
            // as a communication error.
            bool not_updated = true;
            
            EMUHWAddress emu_address = comm_var.CommunicationParameters as EMUHWAddress;
            if (emu_address != null) {
               if (m_driver_params.UseOpticalHead) {

                  // Allows up to three optical-head attempts, numbered 1 to 3; after a failed one,
                  // the input is cleared and the method waits 500 ms.
                  int loop_count = 3;
                  do { // приема на оптическата глава
                     m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Read attempt no " + (4 - loop_count) + "."));
                     not_updated = OpticalHeadUpdate(emu_address);
                     if (not_updated) {
                        m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Read attempt no " + (4 - loop_count) + ". failed."));

                        m_client_channel.ClearInput();
                        Thread.Sleep(500);
                     }
                     if (!not_updated) { break; }
                  } while (--loop_count > 0);
               }
               else {
                  if (m_client_channel.PortMonitorActive) m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Update item: '" + item_to_update.CommVariable.Name + "'"));
                  // Allows up to three attempts; after the post-decrement, the monitor message
                  // shows 1, 2 and 3.
                  int loops = 3;

                  // An empty VariableID marks a disabled item, which is set to 0 without
                  // contacting the device and counts as updated.
                  if (emu_address.VariableID != "") {
                     while (loops-- > 0) {
                        if (m_client_channel.PortMonitorActive) m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Attempt no. " + (3 - loops).ToString() + ", Transmitt speed " + m_driver_params.InitialBaudRate.ToString()));
                        // Every attempt starts at the initial baud rate, because an earlier
                        // attempt may have left the channel at the fast rate.
                        m_client_channel.IoControl(ClientUpdateChannelIoControlCode.QUERY,m_driver_params.InitialBaudRate);
                        int data_length = BuildRequest(emu_address);
                        // Stale input is dropped before the request, so the header read sees only
                        // this reply.
                        m_client_channel.ClearInput();
                        m_client_channel.Write(m_write_buffer,0,data_length);

                        if (m_client_channel.PortMonitorActive) m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Receiving header"));
                        if (m_client_channel.WaitForData(m_ReadTimeout)) {
                           int read_bytes =0;
                           // Header bytes are read one at a time until an LF arrives, the buffer
                           // fills, or ByteTimeout passes with no data.
                           do {
                              read_bytes+= m_client_channel.Read(m_read_buffer,read_bytes,1);
                           }
                           while(m_read_buffer[read_bytes - 1] != (byte) '\n' && read_bytes < m_read_buffer.Length && m_client_channel.WaitForData(m_ByteTimeout));
         
                           if (read_bytes > 0) {
                              if (m_read_buffer[read_bytes - 1] != (byte) '\n') {
                                 if (m_client_channel.PortMonitorActive) m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("No correct header !"));
                                 Thread.Sleep(m_driver_params.ErrorPause);
                                 // Skips the pause at the end of the loop, so the error pause
                                 // takes its place.
                                 continue;
                              }

                              if (m_client_channel.PortMonitorActive) m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Header received"));
                              // The acknowledge is ACK, '0', a rate digit and '0', then CR LF. The
                              // digit is '0' to '6' for 300 to 19200 baud. Any other fast rate
                              // leaves '0'.
                              if (m_driver_params.InitialBaudRate != m_driver_params.FastBaudRate) {
                                 m_write_buffer[0] = 0x06;
                                 m_write_buffer[1] = (byte) '0';
                                 m_write_buffer[2] = (byte) '0';
                                 switch (m_driver_params.FastBaudRate) {
                                    case 300:  m_write_buffer[2] = (byte) '0'; break;
                                    case 600:  m_write_buffer[2] = (byte) '1'; break;
                                    case 1200: m_write_buffer[2] = (byte) '2'; break;
                                    case 2400: m_write_buffer[2] = (byte) '3'; break;
                                    case 4800: m_write_buffer[2] = (byte) '4'; break;
                                    case 9600: m_write_buffer[2] = (byte) '5'; break;
                                    case 19200: m_write_buffer[2] = (byte) '6'; break;
                                 }
                                 m_write_buffer[3] = (byte)'0';
                                 m_write_buffer[4] = (byte)13;		 // CR
                                 m_write_buffer[5] = (byte)10;		 // LF

                                 // The acknowledge goes out at the initial rate, between pauses of
                                 // 200 and 300 ms; only after it is written does the channel
                                 // switch to the fast rate, followed by 100 ms.
                                 Thread.Sleep(200);
                                 m_client_channel.Write(m_write_buffer,0,6);
                                 Thread.Sleep(300);

                                 if (m_client_channel.PortMonitorActive)
                                    m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Changing speed to " + m_driver_params.FastBaudRate.ToString()));
                                 m_client_channel.IoControl(ClientUpdateChannelIoControlCode.QUERY,m_driver_params.FastBaudRate);
                                 
                                 Thread.Sleep(100);
                              }
                           }

                           if (m_client_channel.PortMonitorActive) m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Receiving response"));
                           StringBuilder rcv_data_builder = new StringBuilder();
                            bool tel_rec;
                           // A successful read ends the attempts even when UpdateValues reports
                           // failure, so not_updated can stay true after one full reply.
                           if (ReadResponse(rcv_data_builder,out tel_rec)) {
                              if (rcv_data_builder.Length > 0 && rcv_data_builder[0] == 0x02) rcv_data_builder.Remove(0,1);
                              not_updated = UpdateValues(rcv_data_builder,emu_address);
                              Thread.Sleep(m_driver_params.PauseBetweenTelegrams);
                              break;
                           }
                        }
                        // Reached after a missing reply or a failed response read, so the next
                        // attempt first waits PauseBetweenTelegrams.
                        Thread.Sleep(m_driver_params.PauseBetweenTelegrams);
                     }
                  }
                  else {
                     not_updated = false;
                     if (m_client_channel.PortMonitorActive) m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Disabled item"));
                     item_to_update.CommVariable.SetDoubleValue(ValueSelection.Raw,0,RuntimeValueAttributes.NowAndGood,ValueTransformation.None);
                  }
               }
            }

            // Failures are reported only when a handler is attached; the wait lasts ErrorPause
            // times 1000 milliseconds, and then the handler receives the item.
            if (not_updated && m_communication_error != null) {
               if (m_client_channel.PortMonitorActive) m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Communication error, adding sleep " + m_driver_params.ErrorPause.ToString() + " s"));
               Thread.Sleep(m_driver_params.ErrorPause * 1000);
               m_communication_error(this,item_to_update);
            }
         }

      }
      
      //***************************************************************
      private CommunicationErrorDelegate m_communication_error;
      /// <summary>
      /// Handlers are added and removed under a lock on the driver instance.
      /// </summary>
      public event CommunicationErrorDelegate OnCommunicationError {
         add {
            lock(this) {
               m_communication_error += value;
            }
         }
         remove {
            lock(this) {
               m_communication_error -= value;
            }
         }
      }

      //***************************************************************
      public void InitDriver(IDriverInitializationData init_data) {
         // Parameters created here carry the EMUDriverParams defaults, which then supply both
         // timeouts.
         if (m_driver_params == null) {
            m_driver_params = new EMUDriverParams();
            if (m_client_channel.PortMonitorActive) m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Default timeouts"));
         }

         // ReadTimeout and ByteTimeout are read as milliseconds.
         m_ReadTimeout    = TimeSpan.FromMilliseconds(m_driver_params.ReadTimeout);
         m_ByteTimeout    = TimeSpan.FromMilliseconds(m_driver_params.ByteTimeout);

         if (m_client_channel.PortMonitorActive) m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Timeouts: Read - " + m_driver_params.ReadTimeout + ", Byte - " + m_driver_params.ByteTimeout + ", Pause - " + m_driver_params.PauseBetweenTelegrams + ", ErrorPause - " + m_driver_params.ErrorPause));         

         // AssociatedChannel must be set before this call, since the channel is used without a
         // null check; an open failure raises the error event with a null item.
         try {
            m_client_channel.Open();
            
            if (m_driver_params == null) {
               m_driver_params = new EMUDriverParams();
            }
         }
         catch (ClientDataUpdateChannelException) {
            if (m_communication_error != null) {
               m_communication_error(this,null);
            }
         }
      }

      //***************************************************************
      public Guid DriverGuid { get { return DriverGUID; } }

      //***************************************************************
      public string DriverDescription { get { return "Electricity metering (IEC 62056-21)"; } }

      //***************************************************************
      public bool SupportsChannel(Guid channel_type_guid) { return channel_type_guid == new Guid("2974506A-1C82-4423-ACA9-761A6629E2DE"); }

      //***************************************************************
      public UpdaterItem[] GetRelatedItems(UpdaterItem item,ItemRelation relation) {
         // Only SameDeviceItems is handled, returning every registered item with an EMUHWAddress
         // on the same station, the given item included if registered; any other relation gives an
         // empty array.
         ArrayList list = new ArrayList();
         
         // The item's own parameters must be an EMUHWAddress, because addr is dereferenced inside
         // the loop.
         EMUHWAddress addr = item.CommVariable.CommunicationParameters as EMUHWAddress;

         switch (relation) {
            case ItemRelation.SameDeviceItems:
            foreach(UpdaterItem comm_item in m_registered_items) {
               EMUHWAddress def = comm_item.CommVariable.CommunicationParameters as EMUHWAddress;
               if(def != null && addr.StationNumber == def.StationNumber) {
                  list.Add(comm_item);
               }
            }
            break;
            default: break;
         }
         UpdaterItem[] ret_val = new UpdaterItem[list.Count];
         list.CopyTo(ret_val);
         return ret_val;
      }

      //***************************************************************
      public void RegisterData(UpdaterItemsList items_list) {
         // Must be called before UpdateItem or GetRelatedItems, both of which search this list.
         m_registered_items = items_list;
      }

      //***************************************************************
      public void SpecialFunction(ISpecialFunctionInParameters in_params,out ISpecialFunctionOutParameters out_params) {
         // No special functions exist, so out_params is always null.
         out_params = null;
      }

      //***************************************************************
      public void StopDriver() {
         // Closing is skipped when no channel was ever assigned.
         if (m_client_channel != null) m_client_channel.Close();
      }

      //***************************************************************
      public void CreateCommunicationParameters(CommunicationVariable variable) {
         // Each variable gets a new EMUHWAddress with its defaults; a null variable is ignored.
         if (variable != null)
            variable.CommunicationParameters = new EMUHWAddress();
      }
      #endregion      
      #region IDataUpdatingDriver Members
      
      //***************************************************************
      public IDataUpdateChannel AssociatedChannel { 
         get { return m_client_channel; } 
         set {
            // A null value is rejected too, since null is not an IClientDataUpdateChannel.
            if (!(value is IClientDataUpdateChannel))
               throw new ArgumentException("EMU driver: Channel must implment IClientDataUpdateChannel");

            m_client_channel = value as IClientDataUpdateChannel;
         } 
      }

      public IDriverParameters DriverParameters { 
         get { return m_driver_params; } 
         // Parameters of any other type become null, after which InitDriver or SaveToXML creates
         // defaults.
         set { m_driver_params = value as EMUDriverParams; } 
      }

      /// <summary>
      /// Replaces the variable's parameters with an EMUHWAddress read from the reader, so the
      /// variable must not be null.
      /// </summary>
      public void LoadCommunicationParametersFromXML(CommunicationVariable variable,XmlReader comm_params_reader) {
         EMUHWAddress addr = new EMUHWAddress();
         addr.LoadCommunicationParametersFromXML(comm_params_reader);
         variable.CommunicationParameters = addr;
      }
      public void LoadFromXML(XmlReader reader) {
         // Earlier parameters are discarded, so any element missing from the XML keeps its
         // EMUDriverParams default.
         m_driver_params = new EMUDriverParams();
         if (m_driver_params != null) {

            while (Auxiliary.ReadAndMoveToContent(reader)) {
               // Empty elements are skipped and keep their defaults.
               if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement) {
                  switch (reader.LocalName) {
                     case "InitialBaudRate":
                        // An unparsable baud rate falls back to 300, while unparsable timeouts,
                        // pauses and the optical-head flag keep their defaults.
                        try { m_driver_params.InitialBaudRate = XmlConvert.ToInt32(reader.ReadString());} catch { m_driver_params.InitialBaudRate = 300; }
                        break;
                     case "FastBaudRate":
                        try { m_driver_params.FastBaudRate = XmlConvert.ToInt32(reader.ReadString());} catch { m_driver_params.FastBaudRate = 300; }
                        break;
                     case "ReadTimeout":
                        try { m_driver_params.ReadTimeout = XmlConvert.ToInt32(reader.ReadString());} catch {  }
                        break;
                     case "ByteTimeout":
                        try { m_driver_params.ByteTimeout = XmlConvert.ToInt32(reader.ReadString());} catch {  }
                        break;
                     case "PauseBetweenTelegrams":
                        try { m_driver_params.PauseBetweenTelegrams = XmlConvert.ToInt32(reader.ReadString());} catch {  }
                        break;
                     case "ErrorPause":
                        try { m_driver_params.ErrorPause = XmlConvert.ToInt32(reader.ReadString());} catch {  }
                        break;
                     case "UseOpticalHead":
                        try { m_driver_params.UseOpticalHead = XmlConvert.ToBoolean(reader.ReadString());} catch {  }
                        break;
                  }
               }
               // Reading stops at the closing DriverParams element, and elements with other names
               // are passed over.
               if (reader.LocalName == "DriverParams" && reader.NodeType == XmlNodeType.EndElement) break;
            }
         }
      }
      /// <summary>
      /// Writes the seven values that LoadFromXML reads back by name, first creating defaults if no
      /// parameters are set.
      /// </summary>
      public void SaveToXML(XmlWriter writer) {
         if (m_driver_params == null) {
            m_driver_params = new EMUDriverParams();
         }
         writer.WriteElementString("InitialBaudRate",XmlConvert.ToString(m_driver_params.InitialBaudRate));
         writer.WriteElementString("FastBaudRate",XmlConvert.ToString(m_driver_params.FastBaudRate));
         writer.WriteElementString("ReadTimeout",XmlConvert.ToString(m_driver_params.ReadTimeout));
         writer.WriteElementString("ByteTimeout",XmlConvert.ToString(m_driver_params.ByteTimeout));
         writer.WriteElementString("PauseBetweenTelegrams",XmlConvert.ToString(m_driver_params.PauseBetweenTelegrams));
         writer.WriteElementString("ErrorPause",XmlConvert.ToString(m_driver_params.ErrorPause));
         writer.WriteElementString("UseOpticalHead",XmlConvert.ToString(m_driver_params.UseOpticalHead));
      }
      #endregion
   }
}
