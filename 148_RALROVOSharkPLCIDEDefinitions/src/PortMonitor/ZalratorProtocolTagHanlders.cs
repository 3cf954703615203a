/*
 * Decodes Zalrator DbNet port-monitor records for tags 0x8080, 0x8081 and 0x8082 into value
 * objects and turns them into display text. Each handler is exported through MEF. When
 * ParseTagData is called for tag number 0, the handler creates the matching PMValue object and
 * stores it in the entry. That object's LoadValue then walks nested tags in the byte buffer,
 * moving the shared offset forward. ProcessTag later turns the ValueBase stored on the entry into
 * its text. The two enums give names to the event codes and result codes shown in that text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using RALROVO.Core.Gettext;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Definitions.Tasks.Zalrator;

namespace RALROVO.SharkPLC.IDE.Definitions.PortMonitor
{
	/// <summary>
	/// Holds one update result: station address, WID and result code, filled in that order from the
	/// wire.
	/// </summary>
	public class PMValueZalratorUpdateResult : PMValueBase
	{
		private byte m_DeviceAddress = 0;
		private ushort m_Wid = 0;
		private uint m_Result = 0;

		public PMValueZalratorUpdateResult()
		{
		}

		public byte DeviceAddress
		{
			get { return m_DeviceAddress; }
			set { this.m_DeviceAddress = value; }
		}

		public ushort Wid
		{
			get { return m_Wid; }
			set { m_Wid = value; }
		}

		public uint Result
		{
			get { return m_Result; }
			set { m_Result = value; }
		}

		/// <summary>
		/// Reads tags until the closing tag that ends the enclosing array. enterleave starts at 1,
		/// so nested opening and closing pairs cancel out, and the first unmatched closing tag with
		/// length 0 brings it to 0 and stops the loop. The loop also stops at the end of the
		/// buffer.
		/// </summary>
		public override void LoadValue(byte[] data, ref int offset, int contentLength)
		{
			bool keep = true;
			int enterleave = 1;
			int index = 0;
			while (offset < data.Length && keep)
			{
				int tagLen;
				int binaryLen;
				TagType tagType;
				bool processed = false;

				// ProcessTag returns the header size, so only the header is skipped here. The
				// payload is consumed or skipped below.
				offset += PortMonitorEntry.ProcessTag(data, offset, out tagLen, out binaryLen, out tagType);

				switch (tagType)
				{
					case TagType.Value:
						// Only two-length value tags are read. Any other value is skipped as
						// unprocessed.
						if (tagLen == 2)
						{
							#region set value
							int val = (int)PortMonitorEntry.ReadNumericValue(tagLen, binaryLen, data, ref offset);
							// Values are assigned by position: the first goes to DeviceAddress,
							// the second to Wid, the third to Result, and any further values are
							// read but dropped. Casts truncate, so a first value of 0x1FF gives
							// address 0xFF.
							switch (index)
							{
								case 0: DeviceAddress = (byte)val; break;
								case 1: Wid = (ushort)val; break;
								case 2: Result = (uint)val; break;
							}
							index++;
							#endregion
							processed = true;
						}
						break;

					case TagType.Opening:
						enterleave++;
						break;

					case TagType.Closing:
						enterleave--;
						if (enterleave == 0 && tagLen == 0)
							keep = false;	//end of arraytag
						break;
				}

				// ReadNumericValue has already moved offset through ref, so skipping binaryLen
				// again after a read would overshoot the next tag.
				if (!processed)
					offset += binaryLen;
			}
		}

		public override string ToString()
		{
			// Known codes print by name, others as digits. Result 1 prints "OK", 42 prints "42".
			// With values 5, 258, 1 the line reads "Update result: OK for WID: 258 at station: 5".
			string result = Enum.IsDefined(typeof(ProfibusResultOrStatus), (int)m_Result) ? ((ProfibusResultOrStatus)m_Result).ToString() : m_Result.ToString();
			return SH.Format(GT._("   Update result: {0} for WID: {1} at station: {2}"), result, m_Wid, m_DeviceAddress);
		}
	}

	public class PMValueZalratorProfibusEvent : PMValueBase
	{
		private ProfibusEvent m_ProfibusEvent = ProfibusEvent.None;
		private uint m_EventArgs = 0;

		public ProfibusEvent ProfibusEvent
		{
			get { return m_ProfibusEvent; }
			set { m_ProfibusEvent = value; }
		}

		public uint EventArgs
		{
			get { return m_EventArgs; }
			set { m_EventArgs = value; }
		}


		/// <summary>
		/// Uses the same tag walk as the update result. The first two-length value becomes the
		/// event and the second becomes its argument.
		/// </summary>
		public override void LoadValue(byte[] data, ref int offset, int contentLength)
		{
			bool keep = true;
			int enterleave = 1;
			int index = 0;
			while (offset < data.Length && keep)
			{
				int tagLen;
				int binaryLen;
				TagType tagType;
				bool processed = false;

				offset += PortMonitorEntry.ProcessTag(data, offset, out tagLen, out binaryLen, out tagType);

				switch (tagType)
				{
					case TagType.Value:
						if (tagLen == 2)
						{
							#region set value
							int val = (int)PortMonitorEntry.ReadNumericValue(tagLen, binaryLen, data, ref offset);
							switch (index)
							{
								case 0: ProfibusEvent = (ProfibusEvent)val; break;
								case 1: EventArgs = (uint)val; break;
							}
							index++;
							#endregion
							processed = true;
						}
						break;

					case TagType.Opening:
						enterleave++;
						break;

					case TagType.Closing:
						enterleave--;
						if (enterleave == 0 && tagLen == 0)
							keep = false;	//end of arraytag
						break;
				}

				if (!processed)
					offset += binaryLen;
			}
		}


		public override string ToString()
		{
			// An event number outside the enum prints as its digits through the enum's ToString.
			return SH.Format(GT._("!! Event: {0}, args: {1}"), m_ProfibusEvent, m_EventArgs);
		}
	}


	
	/// <summary>
	/// One entry of a live list: a station address and whether it is active.
	/// </summary>
	public class ProfibusStation
	{
		public ProfibusStation(byte deviceAddress, bool isActive)
		{
			this.DeviceAddress = deviceAddress;
			this.IsActive = isActive;
		}
		public byte DeviceAddress;
		public bool IsActive;

	}

	public class PMValueZalratorLiveList : PMValueBase
	{
		/// <summary>
		/// LoadValue appends to this list, so the list only holds one record's stations if the
		/// object is fresh.
		/// </summary>
		private List<ProfibusStation> m_LiveStations = new List<ProfibusStation>();

		public List<ProfibusStation> LiveStations
		{
			get { return m_LiveStations; }
		}
		public override void LoadValue(byte[] data, ref int offset, int contentLength)
		{
			bool keep = true;
			int enterleave = 1;
			while (offset < data.Length && keep)
			{
				int tagLen;
				int binaryLen;
				TagType tagType;
				bool processed = false;

				offset += PortMonitorEntry.ProcessTag(data, offset, out tagLen, out binaryLen, out tagType);

				switch (tagType)
				{
					case TagType.Value:
						if (tagLen == 2)
						{
							#region set value
							// Each value packs one station: the low byte is the address and bit 8
							// is the active flag. 0x0105 gives active station 5, and 0x0007 gives
							// inactive station 7.
							int val = (int)PortMonitorEntry.ReadNumericValue(tagLen, binaryLen, data, ref offset);
							byte deviceAddress = (byte)(val & 0xff);
							bool isActive = ((val >> 8) & 1) != 0;
							ProfibusStation pbs = new ProfibusStation(deviceAddress, isActive);
							LiveStations.Add(pbs);
							#endregion
							processed = true;
						}
						break;

					case TagType.Opening:
						enterleave++;
						break;

					case TagType.Closing:
						enterleave--;
						if (enterleave == 0 && tagLen == 0)
							keep = false;	//end of arraytag
						break;
				}

				if (!processed)
					offset += binaryLen;
			}
		}

		/// <summary>
		/// Active stations print bare and inactive ones get an apostrophe. The example above prints
		/// "*  Live list: 5 7' ".
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder("*  Live list: ");
			for (int i=0; i<m_LiveStations.Count; ++i)
			{
				if (m_LiveStations[i].IsActive)
					sb.Append(SH.Format("{0} ", m_LiveStations[i].DeviceAddress));
				else
					sb.Append(SH.Format("{0}' ", m_LiveStations[i].DeviceAddress));
			}
			return sb.ToString();
		}

	}

	/// <summary>
	/// The base constructor takes the tag 0x8080 and the DbNet protocol key.
	/// </summary>
	[Export(typeof(PortMonitorTagHandler))]
	public class UpdateResultTagHandler : PortMonitorTagHandler
	{
		public UpdateResultTagHandler()
			: base(0x8080, ZalratorDbNetProtocol.Key)
		{
		}
		/// <summary>
		/// Only entries whose Tag equals this handler's tag are rendered. Anything else returns
		/// false with an empty string.
		/// </summary>
		public override bool ProcessTag(PortMonitorEntry entry, out string processed)
		{
			processed = "";
			if (entry.Tag == this.Tag)
			{
				processed += entry.ValueBase.ToString();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Only tag number 0 is decoded. For other numbers the method returns false and leaves
		/// offset untouched.
		/// </summary>
		public override bool ParseTagData(int tagNumber, byte[] data, ref int offset, int contentLength, PortMonitorEntry entry)
		{
			if (tagNumber == 0)
			{
				entry.ValueBase = new PMValueZalratorUpdateResult();
				entry.ValueBase.LoadValue(data, ref offset, contentLength);
				return true;
			}
			return false;
		}
	}

	[Export(typeof(PortMonitorTagHandler))]
	public class ProfibusEventTagHandler : PortMonitorTagHandler
	{
		public ProfibusEventTagHandler()
			: base(0x8081, ZalratorDbNetProtocol.Key)
		{
		}
		public override bool ProcessTag(PortMonitorEntry entry, out string processed)
		{
			processed = "";
			if (entry.Tag == this.Tag)
			{
				processed += entry.ValueBase.ToString();
				return true;
			}
			return false;
		}

		public override bool ParseTagData(int tagNumber, byte[] data, ref int offset, int contentLength, PortMonitorEntry entry)
		{
			if (tagNumber == 0)
			{
				entry.ValueBase = new PMValueZalratorProfibusEvent();
				entry.ValueBase.LoadValue(data, ref offset, contentLength);
				return true;
			}
			return false;
		}
	}

	[Export(typeof(PortMonitorTagHandler))]
	public class LiveListTagHandler : PortMonitorTagHandler
	{
		public LiveListTagHandler()
			: base(0x8082, ZalratorDbNetProtocol.Key)
		{
		}
		public override bool ProcessTag(PortMonitorEntry entry, out string processed)
		{
			processed = "";
			if (entry.Tag == this.Tag)
			{
				processed += entry.ValueBase.ToString();
				return true;
			}
			return false;
		}

		public override bool ParseTagData(int tagNumber, byte[] data, ref int offset, int contentLength, PortMonitorEntry entry)
		{
			if (tagNumber == 0)
			{
				entry.ValueBase = new PMValueZalratorLiveList();
				entry.ValueBase.LoadValue(data, ref offset, contentLength);
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Members have implicit values 0 to 11 in this order, and the event value read from the wire
	/// is cast straight to them. Reordering members would therefore change how events decode.
	/// </summary>
	public enum ProfibusEvent
	{
		None,
		DuplicateMaster,
		ReadyToEnterRing,
		InRing,
		OutOfRing,
		ClaimToken,
		SingleMaster,
		AddStation,
		RemoveStation,
		RequestComplete,
		FailedStatus,
		FailedPassToken,
	}

	/// <summary>
	/// Values are explicit and have gaps. A number not listed, such as 4, prints as digits in the
	/// update result text.
	/// </summary>
	public enum ProfibusResultOrStatus
	{
		OK = 1,
		NO = 2,
		IV = 3,
		AckUserError = 10,
		AckNoResourceForSendData = 11,
		AckNoServiceActivated = 12,
		AckNoResponse = 13,
		DataLowNoResource = 14,
		DataHighNoResource = 15,
		UserError = 16,
		NoResource = 17,
		NoServiceActivated = 18,
		NoResponse = 19,
		Timeout = 128,
		Cancelled = 129,
		RequestQueueFull = 130,
		InvalidRequestQueue = 131,
		NotOpened = 253,
		Pending = 254,
		ProcessingTimeout = 255,
	}
}
