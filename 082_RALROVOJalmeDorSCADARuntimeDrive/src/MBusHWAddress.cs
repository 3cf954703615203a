/*
 * Holds the per-point M-Bus address and telegram settings, such as station number, value offset,
 * telegram number and count, timeout and several flags, and builds a read address string from
 * them. SaveCommunicationParametersToXML writes one element per field.
 * LoadCommunicationParametersFromXML first resets every field to its default, then overwrites
 * those whose elements are present and parse. CloneCommunicationParameters returns a separate
 * copy. The same fifteen fields appear in InitByDefaultValues, the writer, the reader and the
 * clone, so a new field must be added to all four.
 */
using System;

using System.Xml;

using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.MBus
{
	public class MBusHWAddress : ICommunicationParameters
	{
		public string DefaultName => "mBusHWAddress";
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadCommunicationParametersFromXML);
		public System.Guid TypeId => GetType().GUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveCommunicationParametersToXML);
		/// <summary>
		/// Stored in XML by member name; the reader matches that name ignoring case.
		/// </summary>
		public enum CommunicationProcessType
		{
			Standard = 0,
			CF_ECHO_2 = 1,
		}

		/// <summary>
		/// A null meter type becomes Unknown in ReadAddressString.
		/// </summary>
		public const string		DefaultMeterType					= null;
		public const string		DefaultValueType					= null;
		public const int		DefaultStationNumber				= 1;
		public const int		DefaultValueOffset					= 0;
		public const int		DefaultTelegramCount				= 0;
		public const int		DefaultTelegramNo					= 1;
		public const string		DefaultDivVif						= "FFFF";
		public const bool		DefaultSend_SND_NKE					= true;
		public const int		DefaultTelegramTimeout				= 1500;
		public const bool		DefaultSend_ULTRAHEAT_reset			= false;
		public const int		DefaultAEWChannelNo					= 0;
		public const bool		DefaultFixedStructure               = false;
		public const int		DefaultFixedValueOffset             = 19;
		public const int		DefaultFixedTelegramNo              = 1;
		public const long		DefaultLastUpdate					= 0;
		public const bool		DefaultSigned						= false;
		public const bool		DefaultConvertToBaseUnit			= false;
		public const CommunicationProcessType
								DefaultCommProcessType             = CommunicationProcessType.Standard;

	

		
		/// <summary>
		/// Each backing field here is set by InitByDefaultValues, written by the XML writer, read
		/// by the XML reader and copied by the clone.
		/// </summary>
		private int	mStationNumber;
		private int	mValueOffset;
		private int mTelegramTimeout;
		private int mTelegramNo;
		private CommunicationProcessType mCommProcessType;
		private int mTelegramCount;
		private bool mSend_SND_NKE;
		private bool mSend_ULTRAHEAT_reset;
		private string mDivVif;
		private string mValueType;
		private string mMeterType;
		private long mLastUpdate;
		private bool mSigned;
		private bool mConvertToBaseUnit;
		private bool mFixedStructure;

		public bool ConvertToBaseUnit
		{
			get { return mConvertToBaseUnit; }
			set { mConvertToBaseUnit = value; }
		}

		public bool Signed
		{
			get { return mSigned; }
			set { mSigned = value; }
		}

		public long LastUpdate
		{
			get { return mLastUpdate; }
			set { mLastUpdate = value; }
		}

		public bool FixedStructure
		{
			get { return mFixedStructure; }
			set { mFixedStructure = value; }
		}

		public CommunicationProcessType CommProcessType
		{
			get { return mCommProcessType; }
			set { mCommProcessType = value; }
		}

		public bool Send_ULTRAHEAT_reset
		{
			get { return mSend_ULTRAHEAT_reset; }
			set { mSend_ULTRAHEAT_reset = value; }
		}

		public bool Send_SND_NKE
		{
			get { return mSend_SND_NKE; }
			set { mSend_SND_NKE = value; }
		}

		public int TelegramTimeout
		{
			get { return mTelegramTimeout; }
			set { mTelegramTimeout = value; }
		}

		public int TelegramCount
		{
			get { return mTelegramCount; }
			set { mTelegramCount = value; }
		}

		public string ValueType
		{
			get { return mValueType; }
			set { mValueType = value; }
		}

		public string MeterType
		{
			get { return mMeterType; }
			set { mMeterType = value; }
		}

		public string DivVif
		{
			get { return mDivVif; }
			set { mDivVif = value; }
		}

		public int ValueOffset
		{
			get { return mValueOffset; }
			set { mValueOffset = value; }
		}

		public int TelegramNo
		{
			get { return mTelegramNo; }
			set { mTelegramNo = value; }
		}

		public int StationNumber
		{
			get	{ return mStationNumber;}
			set {mStationNumber = value; }
		}


		#region ctor
		public MBusHWAddress()
		{
			InitByDefaultValues();
		}

		/// <summary>
		/// Sets every field to its Default constant. The loader calls this first, so an element
		/// that is missing, empty or unparsable leaves the default instead of a value from an
		/// earlier load.
		/// </summary>
		public void InitByDefaultValues()
		{
			mMeterType						= DefaultMeterType;
			mValueType						= DefaultValueType;
			mStationNumber					= DefaultStationNumber;
			mValueOffset					= DefaultValueOffset;
			mTelegramNo						= DefaultTelegramNo;
			mDivVif							= DefaultDivVif;
			mSend_SND_NKE					= DefaultSend_SND_NKE;
			mTelegramTimeout				= DefaultTelegramTimeout;
			mTelegramCount					= DefaultTelegramCount;
			mSend_ULTRAHEAT_reset			= DefaultSend_ULTRAHEAT_reset;
			mCommProcessType				= DefaultCommProcessType;
			mFixedStructure					= DefaultFixedStructure;
			mLastUpdate						= DefaultLastUpdate;
			mSigned							= DefaultSigned;
			mConvertToBaseUnit				= DefaultConvertToBaseUnit;
		}
		#endregion


		#region ICommunicationParameters interface implementation
		/// <summary>
		/// Elements are written in a fixed order, but the reader matches them by name, so order
		/// does not matter on load. The station number goes under the element name Address. The
		/// process type is written as its member name, for example CF_ECHO_2.
		/// </summary>
		public void SaveCommunicationParametersToXML(XmlWriter text_writer)
		{
			text_writer.WriteElementString("Address", XmlConvert.ToString(mStationNumber));
			text_writer.WriteElementString("Offset", XmlConvert.ToString(mValueOffset));
			text_writer.WriteElementString("TelegramNo", XmlConvert.ToString(mTelegramNo));
			text_writer.WriteElementString("TelegramCount", XmlConvert.ToString(mTelegramCount));
			text_writer.WriteElementString("TelegramTimeout", XmlConvert.ToString(mTelegramTimeout));
			text_writer.WriteElementString("Send_SND_NKE", XmlConvert.ToString(mSend_SND_NKE));
			// These three strings are null by default. The reader skips an element with no
			// content, so such a field keeps its default on load.
			text_writer.WriteElementString("DivVif", mDivVif);
			text_writer.WriteElementString("MeterType", mMeterType);
			text_writer.WriteElementString("ValueType", mValueType);
			text_writer.WriteElementString("Send_ULTRAHEAT_reset", XmlConvert.ToString(mSend_ULTRAHEAT_reset));
			text_writer.WriteElementString("CommunicationProcess", mCommProcessType.ToString());
			text_writer.WriteElementString("FixedStructure", XmlConvert.ToString(mFixedStructure));
			text_writer.WriteElementString("LastUpdate", XmlConvert.ToString(mLastUpdate));
			text_writer.WriteElementString("Signed", XmlConvert.ToString(mSigned));
			text_writer.WriteElementString("ConvertToBaseUnit", XmlConvert.ToString(mConvertToBaseUnit));
		}

		public Guid DriverGuid
		{
			get	{ return MBusDriverImplementation.DriverGUID; }
		}

		/// <summary>
		/// The read address comes from ReadAddressString; the write address is always an empty
		/// string.
		/// </summary>
		public void GetAddressStrings(out string read_address, out string write_address)
		{
			read_address = ReadAddressString;
			write_address = WriteAddressString;
		}

		public string ReadAddressString
		{
			get	
			{
				string meterTypeStr = string.Empty;
					
				// select meter type string without any space characters  .... Example: "<--- Not specified --->" => "NotSpecified"
				if (mMeterType == null || mMeterType == "<--- Not specified --->")
				{
					// Both null and the placeholder text map to Unknown.
					meterTypeStr = "Unknown";
				}
				else
				{
					meterTypeStr = mMeterType.Replace(" ", "");
				}

				// D3 pads the station number to at least three digits and keeps longer numbers
				// whole. For example, station 5, offset 12 and meter type "Heat Meter" give
				// a005.of12.HeatMeter. Station 1234 gives a1234.
				return string.Format("a{0:D3}.of{1}.{2}", mStationNumber, mValueOffset, meterTypeStr);	
			}
		}

		public string WriteAddressString
		{
			get	{ return "";	}
		}

		/// <summary>
		/// Advances with Auxiliary.ReadAndMoveToContent and handles only start elements that have
		/// content, matching them by local name; unknown names are ignored. Each value is read with
		/// ReadString inside its own try/catch. So a malformed value, such as Address "abc", is
		/// dropped, and the default set at the start stays.
		/// </summary>
		public void LoadCommunicationParametersFromXML(XmlReader commParamsReader)
		{
			InitByDefaultValues();
			while (Auxiliary.ReadAndMoveToContent(commParamsReader))
			{
				if (commParamsReader.NodeType == XmlNodeType.Element && !commParamsReader.IsEmptyElement)
				{
					switch (commParamsReader.LocalName)
					{
						case "Address":
							try
							{
								mStationNumber = XmlConvert.ToInt32(commParamsReader.ReadString());
							}
							catch
							{
							}
						break;
						case "Offset":
							try
							{
								mValueOffset = XmlConvert.ToInt32(commParamsReader.ReadString());
							}
							catch
							{
							}
						break;
						case "TelegramNo":
							try
							{
								mTelegramNo = XmlConvert.ToInt32(commParamsReader.ReadString());
							}
							catch
							{
							}
						break;
						case "DivVif":
							try
							{
								mDivVif = commParamsReader.ReadString();
							}
							catch
							{
							}
						break;
						case "MeterType":
							try
							{
								mMeterType = commParamsReader.ReadString();
							}
							catch
							{
							}
						break;
						case "ValueType":
							try
							{
								mValueType = commParamsReader.ReadString();
							}
							catch
							{
							}
						break;
						case "TelegramCount":
							try
							{
								mTelegramCount = XmlConvert.ToInt32(commParamsReader.ReadString());
							}
							catch
							{
							}
						break;
						case "TelegramTimeout":
							try
							{
								mTelegramTimeout = XmlConvert.ToInt32(commParamsReader.ReadString());
							}
							catch
							{
							}
						break;
						case "Send_SND_NKE":
							try
							{
								mSend_SND_NKE = XmlConvert.ToBoolean(commParamsReader.ReadString());
							}
							catch
							{
							}
						break;
						case "Send_ULTRAHEAT_reset":
							try
							{
								mSend_ULTRAHEAT_reset = XmlConvert.ToBoolean(commParamsReader.ReadString());
							}
							catch
							{
							}
						break;
						case "CommunicationProcess":
							try
							{
								// Enum.Parse ignores case here and also accepts numeric text, so
								// "cf_echo_2" and "1" both give CF_ECHO_2.
								mCommProcessType = (CommunicationProcessType)Enum.Parse(typeof(CommunicationProcessType),commParamsReader.ReadString(), true);
							}
							catch
							{
							}
						break;
						case "FixedStructure":
							try
							{
								mFixedStructure = XmlConvert.ToBoolean(commParamsReader.ReadString());
							}
							catch
							{
							}
						break;
						case "LastUpdate":
							try
							{
								mLastUpdate = XmlConvert.ToInt64(commParamsReader.ReadString());
							}
							catch
							{
							}
						break;
						case "Signed":
							try
							{
								mSigned = XmlConvert.ToBoolean(commParamsReader.ReadString());
							}
							catch
							{
							}
						break;
						case "ConvertToBaseUnit":
							try
							{
								mConvertToBaseUnit = XmlConvert.ToBoolean(commParamsReader.ReadString());
							}
							catch
							{
							}
						break;

							
						

					}
				}
				// Returns at the closing CommParams element, so elements after this block are not
				// read here.
				if (commParamsReader.LocalName == "CommParams" && commParamsReader.NodeType == XmlNodeType.EndElement)
					return;
			}
		}
		
		/// <summary>
		/// Starts from a new instance, which already holds the defaults, then copies all fifteen
		/// fields. Strings are duplicated with String.Copy, and null stays null. Some fields go
		/// through properties and some are set directly; both give the same result, because the
		/// setters only assign.
		/// </summary>
		public ICommunicationParameters CloneCommunicationParameters()
		{
			MBusHWAddress clone_comm_param		= new MBusHWAddress();
			clone_comm_param.StationNumber		= mStationNumber;
			clone_comm_param.TelegramCount		= mTelegramCount;
			clone_comm_param.TelegramNo			= mTelegramNo;
			clone_comm_param.ValueOffset		= mValueOffset;
			clone_comm_param.mTelegramTimeout	= mTelegramTimeout;
			clone_comm_param.mSend_SND_NKE		= mSend_SND_NKE;
			clone_comm_param.DivVif				= mDivVif == null ? null : String.Copy(mDivVif);
			clone_comm_param.mValueType			= mValueType == null ? null : String.Copy(mValueType);
			clone_comm_param.mMeterType			= mMeterType == null ? null : String.Copy(mMeterType);
			clone_comm_param.mCommProcessType	= mCommProcessType;
			clone_comm_param.mSend_ULTRAHEAT_reset	= mSend_ULTRAHEAT_reset;
			clone_comm_param.mFixedStructure    = mFixedStructure;
			clone_comm_param.mLastUpdate        = mLastUpdate;
			clone_comm_param.mSigned            = mSigned;
			clone_comm_param.mConvertToBaseUnit = mConvertToBaseUnit;

			return clone_comm_param;
		}

		/// <summary>
		/// Returns a new default description on each call; nothing in it depends on these
		/// parameters.
		/// </summary>
		public CommunicationDataTypeDescription GetTypeDescription()
		{
			return new CommunicationDataTypeDescription();
		}
		#endregion

	}
}
