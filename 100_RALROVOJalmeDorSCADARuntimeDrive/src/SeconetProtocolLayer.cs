/*
 * Runs the master side of a Seconet link over a client data-update channel, covering link setup,
 * login, state queries and unsolicited traffic. Each public call builds a frame into the shared
 * write buffer, sends it, then reads framed replies into the shared read buffer until the expected
 * reply arrives, a timeout passes, or a cancel link throws. While a call waits, frames other than
 * the awaited reply go to the asynchronous handler, which answers empty tokens and copies element
 * states into matching registered items. Both buffers are reused by every call, so a reply must be
 * parsed from m_ReadBuffer before the next receive, and a Build_ call must come right before its
 * SendRequest. LastTrafficStamp moves forward on every send and every accepted frame.
 */
using System;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using System.Diagnostics;
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Seconet
{
	/// <summary>Class SeconetProtocolLayer - Driver protocol layer</summary>
	public class SeconetProtocolLayer
	{
		/* Store variables. */
		private SeconetDriverParameters m_DriverParameters;
		/// <summary>
		/// All frame traffic and port-monitor messages go through this channel; OpenCommChannel
		/// opens it lazily before each wait or send.
		/// </summary>
		private IClientDataUpdateChannel m_ClientChannel;
		/// <summary>
		/// Set to UtcNow after each SendRequest and after each frame that ReceiveResponse accepts.
		/// </summary>
		private DateTime m_LastTrafficStamp;

		/// <summary>Property LastTrafficStamp</summary>
		/// <value>DateTime value.</value>
		public DateTime LastTrafficStamp
		{
			get {return m_LastTrafficStamp;}
			set {m_LastTrafficStamp = value;}
		}

		/* Transfering buffers. */
		private byte[]	m_ReadBuffer	= new byte[2048];	// Buffer for transferring data
		/// <summary>
		/// ReceiveResponse rejects any frame whose parsed length exceeds the read buffer, and
		/// SendRequest writes as many bytes as the length in the write buffer's own header.
		/// </summary>
		private byte[]	m_WriteBuffer	= new byte[2048];	// Buffer for transferring data
		/// <summary>
		/// Searched on every received element state, and swept after an aggregated query to refresh
		/// items that got no state.
		/// </summary>
		private UpdaterItemsList m_RegisteredItems;

		#region Highlevel protocol functions

		/// <summary>SeconetProtocolLayer constructor</summary>
		/// <param name="driverParameters">SeconetDriverParameters parameters.</param>
		/// <param name="clientChannel">IClientDataUpdateChannel value.</param>
		/// <param name="registeredItems">UpdaterItemsList registered items.</param>
		public SeconetProtocolLayer(SeconetDriverParameters driverParameters, IClientDataUpdateChannel clientChannel, UpdaterItemsList registeredItems)
		{
			m_DriverParameters = driverParameters;
			m_ClientChannel = clientChannel;
			m_RegisteredItems = registeredItems;
			// MinValue means no frame has been sent or received yet.
			m_LastTrafficStamp = DateTime.MinValue;
		}

		/// <summary>ProcessMasterCallRequest</summary>
		/// <returns>bool value.</returns>
		public bool ProcessMasterCallRequest()
		{
			SeconetAux.Build_LCPMasterCallRequest(m_WriteBuffer);
			// Succeeds only if an LCP slave call acknowledge arrives within 1200 ms; other frames
			// in that window go to the asynchronous handler.
			if (SendRequestAndWaitForN3Response(1200, N3_IPInternalProtocols.LCP, (int)LCPMessageCodes.SlaveCallAcknowledge))
			{
				return true;
			}
			return false;
		}


		/// <summary>Handshake</summary>
		/// <returns>bool value.</returns>
		public bool Handshake()
		{
			SeconetAux.Build_LCPAccept(m_WriteBuffer);
			// Each step sends the frame just built and waits for the next expected reply, and the
			// first timeout makes the whole handshake return false: LCP accept, NCP client
			// request, NCP answer, NCP ack, PAP user request, PAP user data, PAP accept.
			if (SendRequestAndWaitForN3Response(1200, N3_IPInternalProtocols.NCP, (int)NCPMessageCodes.ClientRequest))
			{
				int length;
				byte[] identification = new byte[1024];
				// Parsed before the next send, because the following receive overwrites
				// m_ReadBuffer; length tells how many identification bytes are passed into the
				// answer.
				SeconetAux.Parse_NCPClientRequest(m_ReadBuffer, identification, out length);

				SeconetAux.Build_NCPClientAnswer(m_WriteBuffer, identification, length);
				if (SendRequestAndWaitForN3Response(15000, N3_IPInternalProtocols.NCP, (int) NCPMessageCodes.ClientACK))
				{
					// Nothing is sent here: after the NCP ack the slave must open PAP with a user
					// request within 2000 ms.
					if (WaitForN3Response(2000, N3_IPInternalProtocols.PAP, (int)PAPMessageCodes.UserRequest))
					{
						uint letter;
						// The letter from the user request goes into the user-data frame together
						// with the configured user and password.
						SeconetAux.Parse_PAPUserRequest(m_ReadBuffer, out letter);

						SeconetAux.Build_PAPUserData(m_WriteBuffer, letter, m_DriverParameters.User, m_DriverParameters.Password);
						if (SendRequestAndWaitForN3Response(15000, N3_IPInternalProtocols.PAP, (int)PAPMessageCodes.UserAccept))
						{
							return true;
						}
					}
				}
			}
			return false;
		}
		#endregion

		#region Medium level functions
		/// <summary>ProcessAggregatedStateRequest</summary>
		/// <param name="address">int value.</param>
		/// <returns>bool value.</returns>
		public bool ProcessAggregatedStateRequest(int address)
		{
			SeconetAux.Build_CAMPAggregatedStateQuerry(m_WriteBuffer);
			// The query start must arrive within 10000 ms; element states then stream in until an
			// HL frame of type query end.
			if (SendRequestAndWaitForHLResponse(10000, CAMPInformationType.StateQueryStart))
			{
				SeconetN3MessageEnvelope envelope ;
				CAMPInformationType infoType = CAMPInformationType.Unknown;

				// Taken before any state is read, so every item updated during the query has a
				// timestamp at or after start.
				DateTime start = DateTime.UtcNow;
				do 
				{
					// Each HL frame, the final query end included, goes to the asynchronous
					// handler, which applies element states and ignores other HL types; the 10000
					// ms limit applies to each frame, so a long query only fails on a gap of that
					// length.
					if (WaitForHLResponse(10000, out envelope, out infoType))
					{
						ProcessAsynchronousMessages(envelope);
					}
					else
					{
						if (m_ClientChannel.PortMonitorActive)
						{
							m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("AggregatedQuerry: QueryEnd timeout"));
						}
						// Nepodari sa nacitat odpoved - timeout
						return false;
					}
				} while (infoType != CAMPInformationType.StateQueryEnd);

				// Vsetkym neaktualizovanym polozkam nastav quality Good a aktualny cas
				for (int i=0; i < m_RegisteredItems.Count; i++)
				{
					DateTime updated;
					RuntimeValueAttributes atributes;
					// Read only to learn the item's timestamp and to write the same value back.
					long value = m_RegisteredItems[i].CommVariable.GetInt64(ValueSelection.RawOrCurrentValue, out atributes, ValueTransformation.None);
					updated = atributes.Time;
					// Items older than start got no state during the query and are rewritten with
					// the current time and Good quality; with start at t=0, an item last set at
					// t=-300 s is refreshed and one set at t=+3 s is left alone.
					if (start > updated)
					{
						m_RegisteredItems[i].CommVariable.SetInt64Value(ValueSelection.RawOrCurrentValue, value, RuntimeValueAttributes.NowAndGood, ValueTransformation.None);
					}
				}
				return true;
			}
			if (m_ClientChannel.PortMonitorActive)
			{
				m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("AggregatedQuerry: QueryStart timeout"));
			}
			return false;
		}


		/// <summary>ProcessIndividualStateRequest</summary>
		/// <param name="updaterItem">UpdaterItem value.</param>
		/// <returns>bool value.</returns>
		public bool ProcessIndividualStateRequest(UpdaterItem updaterItem)
		{
			/* Build request message. */
			SeconetAddress adr = updaterItem.CommVariable.CommunicationParameters as SeconetAddress;
			// Only this element is queried, but states for other elements that arrive meanwhile
			// still update their items.
			SeconetAux.Build_CAMPIndividualQuery(m_WriteBuffer, adr.ElementType, adr.FunctionType, adr.ElementNumber, adr.SubElementNumber);

			if (m_ClientChannel.PortMonitorActive)
			{
				this.m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(string.Format("Individual reqeust {0}.{1}.{2}", adr.ElementType, adr.ElementNumber, adr.SubElementNumber)));
			}

			// Sent without waiting here; the loop below does the waiting so it can sort the
			// arriving states by address.
			SendRequest();

			// Bounds the whole exchange to 3000 ms, while each single wait below lasts at most
			// 1000 ms.
			DateTime start = DateTime.UtcNow;

			do
			{
				CAMPInformationType infoType = CAMPInformationType.Unknown;
				SeconetN3MessageEnvelope envelope = SeconetN3MessageEnvelope.GetEmptyEnvelope();
				if (WaitForHLResponse(1000, out envelope, out infoType))
				{
					if (infoType == CAMPInformationType.ElementState || infoType == CAMPInformationType.ElementStateNoTime)
					{
						SeconetElementState element = SeconetElementState.Parse(m_ReadBuffer);

						if (adr.ElementType == element.ElementType)
						{
							// An address subtype of 0 accepts any element subtype; otherwise the
							// subtypes must be equal.
							if (adr.Subtype == element.Subtype || adr.Subtype == 0)	/* Addressing for subele items! Hard address check if necessary..*/
							{
								if (adr.FunctionType == element.FunctionType && adr.ElementNumber == element.ElementNumber)
								{
									// Sub-element 255 in the reply stands for all sub-elements:
									// the exact match updates this item, and FindAndUpdateItem
									// then updates every registered sub-element of the element.
									if (adr.SubElementNumber == element.SubElementNumber)
									{
										UpdateItemValue(element, updaterItem);
									}
									/* Process update of all SubElements. */
									if (element.SubElementNumber == 255)
									{
										FindAndUpdateItem(element);
									}

									// Returns true once element type, subtype, function and number
									// match, even if neither sub-element condition above held.
									return true;
								}
							}
						}
						/* Payload od diffrent element is coming - update them. */
						FindAndUpdateItem(element);
					}
					else
					{

						// An acknowledge instead of a state stamps the item with the current time
						// and Good|Unknown quality, and the request reports false.
						if (infoType == CAMPInformationType.Acknowledge)
						{
							updaterItem.CommVariable.SetValueData(ValueSelection.RawOrCurrentValue, new RuntimeValueAttributes(DateTime.UtcNow, ValueQuality.Good | ValueQuality.Unknown));
							return false;
						}
						ProcessAsynchronousMessages(envelope);
					}
				}

				TimeSpan elapsed = DateTime.UtcNow - start;
				// Checked after every wait, so the loop can run past 3000 ms by up to one wait.
				if (elapsed.TotalMilliseconds >= 3000)
				{
					updaterItem.CommVariable.SetValueData(ValueSelection.RawOrCurrentValue, new RuntimeValueAttributes(DateTime.UtcNow, ValueQuality.Good | ValueQuality.Unknown));
					return false;
				}

			} while (true);
		}

		private void FindAndUpdateItem(SeconetElementState element)
		{
			if (m_ClientChannel.PortMonitorActive)
			{
				this.m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Received element: " + element.ToString()));
			}
			// Every registered item is tested, so several items can take the same state; with
			// sub-element 255 the sub-element number is ignored, otherwise it must match too.
			for(int i=0; i < this.m_RegisteredItems.Count; i++)
			{
				SeconetAddress adr = m_RegisteredItems[i].CommVariable.CommunicationParameters as SeconetAddress;
				if (element.SubElementNumber == 255)
				{
					if (adr.ElementType == element.ElementType)
					{
						if (adr.Subtype == element.Subtype || adr.Subtype == 0)	/* Addressing for subele items! Hard address check if necessary..*/
						{
							if (adr.FunctionType == element.FunctionType && adr.ElementNumber == element.ElementNumber)
							{
								UpdateItemValue(element, m_RegisteredItems[i]);
							}
						}
					}
				}
				else
				{
					if (adr.ElementType == element.ElementType)
					{
						if (adr.Subtype == element.Subtype || adr.Subtype == 0)	/* Addressing for subele items! Hard address check if necessary..*/
						{
							if (adr.FunctionType == element.FunctionType && adr.ElementNumber == element.ElementNumber && adr.SubElementNumber == element.SubElementNumber)
							{
								UpdateItemValue(element, m_RegisteredItems[i]);
							}
						}
					}
				}
			}
		}

		private void UpdateItemValue(SeconetElementState element, UpdaterItem item)
		{
			// Items flagged WriteOnly in their communication block are never overwritten from
			// received states.
			if ((item.CommVariable.CommunicationBlock & StatusBits.WriteOnly) != StatusBits.WriteOnly)
			{
				int var = element.State;

				// With StateEnd in the add-info the stored value is 0 whatever the reported state,
				// e.g. state 3 with StateEnd stores 0.
				if (element.IsSignalizedInAddInfo(CAMPAddInfo.StateEnd))
				{
					var = 0;
				}
				item.CommVariable.SetInt64Value(ValueSelection.RawOrCurrentValue, var, RuntimeValueAttributes.NowAndGood, ValueTransformation.None);
				m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(string.Format("Parsed: {0}", element.ToString())));
			}
		}
		#endregion


		#region Low level functions

		/// <summary>ProcessAsynchronousMessages</summary>
		/// <param name="envelope">SeconetN3MessageEnvelope value.</param>
		/// <returns>bool value.</returns>
		private bool ProcessAsynchronousMessages(SeconetN3MessageEnvelope envelope)
		{
			// Returns true only for an answered empty token or an applied element state; a cancel
			// link throws, and any other frame returns false after a port-monitor note.
			if (!envelope.HLP)
			{
				if(envelope.ProtocolId == N3_IPInternalProtocols.LCP)
				{
					if (envelope.MessageCode == (int) LCPMessageCodes.CancelLink)
					{
						N3_CancelLinkValues reason;
						int subcode = 0;

						// The exception carries the reason and subcode out of whichever wait loop
						// received the frame, ending that request.
						SeconetAux.Parse_LCPCancelLink(m_ReadBuffer, out reason, out subcode);
						if (m_ClientChannel.PortMonitorActive)
						{
							this.m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(string.Format("Cancel link received. Reason: {0} Subcode: {1}", reason.ToString(), subcode)));
						}
						throw new Exception(string.Format("Cancel link received. Reason: {0} Subcode: {1}", reason.ToString(), subcode));
					}
					else
					{
						if (envelope.MessageCode == (int) LCPMessageCodes.EmptyToken)
						{
							// An empty token from the slave is answered with an empty token built
							// with both flags false.
							SeconetAux.Build_LCPEmptyToken(m_WriteBuffer, false, false);
							SendRequest();
							return true;
						}
					}
				}
				if (m_ClientChannel.PortMonitorActive)
				{
					this.m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(string.Format("Unsupported asynchronous N3 frame: ProtocolId = {0}  MessageCode = {1}", envelope.ProtocolId, envelope.MessageCode)));
				}
				// Unsupported asynchronous N3 frame: ProtocolId = {0}  MessageCode = {1}
				return false;
			}
			else
			{
				// Reads m_ReadBuffer, which still holds the frame behind envelope, so this must
				// run before the next receive.
				CAMPInformationType hltype = SeconetAux.GetHLInformationType(m_ReadBuffer);
				if (hltype == CAMPInformationType.ElementState || hltype == CAMPInformationType.ElementStateNoTime)
				{
					if (m_ClientChannel.PortMonitorActive)
					{
						this.m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Asynchronous element state received"));
					}
					SeconetElementState element = SeconetElementState.Parse(m_ReadBuffer);

					FindAndUpdateItem(element);

					return true;
				}
				else
				{
					if (m_ClientChannel.PortMonitorActive)
					{
						this.m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(string.Format("Asynchronous message received:  {0}", hltype.ToString())));
					}
					return false;
				}
			}
		}

		/// <summary>SendRequestAndWaitForHLResponse method</summary>
		/// <param name="timeout">Timeout in miliseconds.</param>
		/// <param name="informationType">CAMPInformationType value.</param>
		/// <returns>bool value.</returns>
		public bool SendRequestAndWaitForHLResponse(int timeout, CAMPInformationType informationType)
		{
			// Sends whatever frame the caller last built in m_WriteBuffer.
			SendRequest();
			return WaitForHLResponse(timeout, informationType);
		}
		

		/// <summary>SendRequestAndWaitForN3Response</summary>
		/// <param name="timeout">int value.</param>
		/// <param name="N3_Protocol">N3_IPInternalProtocols value.</param>
		/// <param name="messageCode">int value.</param>
		/// <returns>bool value.</returns>
		public bool SendRequestAndWaitForN3Response(int timeout, N3_IPInternalProtocols N3_Protocol, int messageCode)
		{
			// Sends whatever frame the caller last built in m_WriteBuffer.
			SendRequest();
			return WaitForN3Response(timeout, N3_Protocol, messageCode);
		}


		/// <summary>WaitForN3Response</summary>
		/// <param name="timeout">int value.</param>
		/// <param name="N3_Protocol">N3_IPInternalProtocols value.</param>
		/// <param name="messageCode">int value.</param>
		/// <returns>bool value.</returns>
		public bool WaitForN3Response(int timeout, N3_IPInternalProtocols N3_Protocol, int messageCode)
		{
			OpenCommChannel();
			DateTime start = DateTime.UtcNow;
			SeconetN3MessageEnvelope envelope = SeconetN3MessageEnvelope.GetEmptyEnvelope();

			// The loop ends after timeout ms since start, and each WaitForData call is given the
			// full timeout, not the time remaining.
			while ((DateTime.UtcNow - start).TotalMilliseconds < timeout)
			{
				if (m_ClientChannel.WaitForData(TimeSpan.FromMilliseconds(timeout)))
				{
					if (ReceiveResponse(out envelope))
					{
						// Protocol and message code must both match; a frame with the right
						// protocol but another code goes to the asynchronous handler, which can
						// throw on a cancel link.
						if (envelope.ProtocolId == N3_Protocol && envelope.MessageCode == messageCode)
						{
							return true;
						}
						ProcessAsynchronousMessages(envelope);
					}
				}
			}
			if (m_ClientChannel.PortMonitorActive)
			{
				this.m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(string.Format("N3Response timeout: {0} expected code {1}", N3_Protocol.ToString(), messageCode)));
			}
			// N3Response timeout: {0} expected code {1}
			return false;
		}


		/// <summary>WaitForHLResponse</summary>
		/// <param name="timeout">int value.</param>
		/// <param name="informationType">CAMPInformationType value.</param>
		/// <returns>bool value.</returns>
		public bool WaitForHLResponse(int timeout, CAMPInformationType informationType)
		{
			OpenCommChannel();
			DateTime start = DateTime.UtcNow;
			SeconetN3MessageEnvelope envelope = SeconetN3MessageEnvelope.GetEmptyEnvelope();
			while ((DateTime.UtcNow - start).TotalMilliseconds < timeout)
			{
				if (m_ClientChannel.WaitForData(TimeSpan.FromMilliseconds(timeout)))
				{
					if (ReceiveResponse(out envelope))
					{
						if (envelope.HLP)
						{
							// Only an HL frame of the requested type ends the wait; other HL
							// frames and all N3 control frames go to the asynchronous handler.
							if (SeconetAux.GetHLInformationType(m_ReadBuffer) == informationType)
							{
								return true;
							}
						}
						ProcessAsynchronousMessages(envelope);
					}
				}
			}
			if (m_ClientChannel.PortMonitorActive)
			{
				this.m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(string.Format("HLResponse timeout: {0}", informationType.ToString())));
			}
			// HLResponse timeout: {0}
			return false;
		}

		/// <summary>WaitForHLAnswer</summary>
		/// <param name="timeout">int value.</param>
		/// <param name="envelope">out SeconetN3MessageEnvelope value.</param>
		/// <param name="informationType">CAMPInformationType value.</param>
		/// <returns>bool value.</returns>
		public bool WaitForHLResponse(int timeout, out SeconetN3MessageEnvelope envelope, out CAMPInformationType informationType)
		{
			informationType = CAMPInformationType.Unknown;
			envelope = SeconetN3MessageEnvelope.GetEmptyEnvelope();
			OpenCommChannel();
			DateTime start = DateTime.UtcNow;

			while ((DateTime.UtcNow - start).TotalMilliseconds < timeout)
			{
				if (m_ClientChannel.WaitForData(TimeSpan.FromMilliseconds(timeout)))
				{
					if (ReceiveResponse(out envelope))
					{
						// Unlike the other overload, any HL frame ends the wait and its type is
						// returned for the caller to check; on timeout it stays Unknown.
						if (envelope.HLP)
						{
							informationType = SeconetAux.GetHLInformationType(m_ReadBuffer);
							return true;
						}
						ProcessAsynchronousMessages(envelope);
					}
				}
			}
			if (m_ClientChannel.PortMonitorActive)
			{
				this.m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(string.Format("HLResponse timeout.")));
			}
			// HLResponse timeout.
			return false;
		}


		/// <summary>WaitForAsynchronousResponse</summary>
		/// <param name="timeout">int value.</param>
		/// <returns>bool value.</returns>
		public bool WaitForAsynchronousResponse(int timeout)
		{
			OpenCommChannel();
			DateTime start = DateTime.UtcNow;

			SeconetN3MessageEnvelope envelope = SeconetN3MessageEnvelope.GetEmptyEnvelope();
			while ((DateTime.UtcNow - start).TotalMilliseconds < timeout)
			{
				if (m_ClientChannel.WaitForData(TimeSpan.FromMilliseconds(timeout)))
				{
					if (ReceiveResponse(out envelope))
					{
						// Returns on the first frame the asynchronous handler accepts, an empty
						// token or an element state; a timeout gives no port-monitor note.
						if (ProcessAsynchronousMessages(envelope))
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>ReceiveResponse</summary>
		/// <param name="envelope">out SeconetN3MessageEnvelope value.</param>
		/// <returns>bool value.</returns>
		public bool ReceiveResponse(out SeconetN3MessageEnvelope envelope)
		{
			// A frame is a 6-byte header whose first two bytes are fixed sync values and which
			// carries the total length, followed by length-6 more bytes; a short read of the
			// header (100 ms) or of the rest (1000 ms) returns false silently.
			envelope = SeconetN3MessageEnvelope.GetEmptyEnvelope();

			/* Read frame header - header length = 6 bytes. */
			if (m_ClientChannel.ReadBlock(m_ReadBuffer, 0, 6, TimeSpan.FromMilliseconds(100)) != 6)
			{
				return false;
			}

			/* Check Esync. */
			if (m_ReadBuffer[0] != 113 ||
				m_ReadBuffer[1] != 23)
			{
				if (m_ClientChannel.PortMonitorActive)
				{
					this.m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Unexpected start of response. Wrong Esync."));
				}
				return false;
			}

			/* Frame length parsing. */
			int length = SeconetN3MessageEnvelope.ParseLength(m_ReadBuffer);
			// The length includes the header, so it must be at least 6 and fit the read buffer;
			// for 20 the next read fetches 14 bytes into offsets 6 to 19.
			if (length < 6 || length > m_ReadBuffer.Length)
			{
				if (m_ClientChannel.PortMonitorActive)
				{
					this.m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(string.Format("Unexpected frame length: {0}", length)));
				}
				return false;
			}
			/* Read rest of the frame. */
			if (m_ClientChannel.ReadBlock(m_ReadBuffer, 6, length-6, TimeSpan.FromMilliseconds(1000)) != length-6)
			{
				return false;
			}

			/* Parse N3 envelope. */
			if (!envelope.Parse(m_ReadBuffer))
			{
				if (m_ClientChannel.PortMonitorActive)
				{
					this.m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Unexpected start/end of response. Wrong Esync."));
				}
				return false;
			}

			/* High level protocol and verify length. */
			if (envelope.HLP && !SeconetAux.CheckHLResponse(m_ReadBuffer, envelope.UserDataLength))
			{
				if (m_ClientChannel.PortMonitorActive)
				{
					this.m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Corrupted HL Frame - Unexpected data length or unknown address (not local)."));
				}
				return false;
			}

			/* Acknowledge sending. */
			if (envelope.ACR)
			{
				// A frame with ACR set is answered at once with an empty token whose second flag
				// is set; this overwrites m_WriteBuffer, so a frame built before a wait cannot be
				// resent from it afterwards.
				SeconetAux.Build_LCPEmptyToken(m_WriteBuffer, false, true);
				SendRequest();
			}

			// Only a frame that passed every check counts as traffic.
			m_LastTrafficStamp = DateTime.UtcNow;
			return true;
		}

		/// <summary>SendRequest method</summary>
		public void SendRequest()
		{
			OpenCommChannel();
			// The byte count comes from the length field in the built frame's header, so a Build_
			// call must fill m_WriteBuffer first.
			m_ClientChannel.Write(m_WriteBuffer, 0, SeconetN3MessageEnvelope.ParseLength(m_WriteBuffer));
			m_LastTrafficStamp = DateTime.UtcNow;
		}

		/// <summary>OpenChannel</summary>
		/// <returns>bool value.</returns>
		public bool OpenCommChannel()
		{
			// Opens only when closed; an exception from Open, or a channel still closed
			// afterwards, gives false.
			if (!m_ClientChannel.Opened)
			{
				try
				{
					m_ClientChannel.Open();
				}
				catch
				{
					return false;
				}
				if (!m_ClientChannel.Opened)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>CloseLink</summary>
		/// <param name="cancelReason">N3_CancelLinkValues value.</param>
		/// <param name="subCode">int value.</param>
		public void CloseLink(N3_CancelLinkValues cancelReason, int subCode)
		{
			// On an open channel the cancel link is sent and the channel closed; on a closed one
			// nothing happens.
			if (m_ClientChannel.Opened)
			{
				SeconetAux.Build_LCPCancelLink(m_WriteBuffer, cancelReason, subCode);
				SendRequest();
				m_ClientChannel.Close();
			}
		}

		/// <summary>SendEmptyToken</summary>
		public void SendEmptyToken()
		{
			// Built with the first flag set and sent without waiting for any reply.
			SeconetAux.Build_LCPEmptyToken(m_WriteBuffer, true, false);
			SendRequest();
		}

		/// <summary>SendCommand</summary>
		public void SendCommand()
		{
			// Sends a CAMP command with fixed arguments, then waits up to 10000 ms for the first
			// frame the asynchronous handler accepts; the wait's result is discarded.
			SeconetAux.Build_CAMPCommand(m_WriteBuffer, CAMPElementType.Zone, CAMPFunctionType.Self, 0, 259);
			SendRequest();
			WaitForAsynchronousResponse(10000);
		}
		#endregion
	}
}
