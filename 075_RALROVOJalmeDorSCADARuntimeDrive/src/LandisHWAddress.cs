/*
 * Describes one Landis data point address as communication parameters for the driver. ToString
 * builds the text used as both the read and the write address. XML save writes each field as its
 * own element, and XML load resets the fields and reads them back. ReadFrom and WriteTo send the
 * persistence reader and writer through those XML methods, and CloneCommunicationParameters copies
 * the addressing fields into a new instance.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Landis
{
	#region class LandisHWAddress

	public class LandisHWAddress : ICommunicationParameters
	{
		public string DefaultName => "landisHWAddress";
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadCommunicationParametersFromXML);
		public System.Guid TypeId => GetType().GUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveCommunicationParametersToXML);
		#region Private fields

		private byte[] m_Data = new byte[1024];

		private int mAddress;
		private char mSubAddress;
		private int mConfigNumber;
		private TelegramType mTelegramType;
		private int m_AdrIndex;

		private string mPr;
		private string mFn;
		private string mSp;

		#endregion Private fields

		#region Properties

		public int Address
		{
			get
			{
				return mAddress;
			}
			set
			{
				mAddress = value;
			}
		}

		public char SubAddress
		{
			get
			{
				return mSubAddress;
			}
			set
			{
				mSubAddress = value;
			}
		}

		public int ConfigNumber
		{
			get
			{
				return mConfigNumber;
			}
			set
			{
				mConfigNumber = value;
			}
		}

		public TelegramType TelegramType
		{
			get
			{
				return mTelegramType;
			}
			set
			{
				mTelegramType = value;
			}
		}

		public int AdrIndex
		{
			get
			{
				return m_AdrIndex;
			}
			set
			{
				m_AdrIndex = value;
			}
		}

		public string Pr
		{
			get
			{
				return mPr;
			}
			set
			{
				mPr = value;
			}
		}

		public string Fn
		{
			get
			{
				return mFn;
			}
			set
			{
				mFn = value;
			}
		}

		public string Sp
		{
			get
			{
				return mSp;
			}
			set
			{
				mSp = value;
			}
		}
		#endregion Properties


		public override string ToString()
		{
			// For example, TelegramType PA, address 12, sub-address 'A', Pr "1", Sp "2" and Fn "3"
			// give "PA_12 A 1.2.3". With sub-address 0 the middle part is dropped, giving "PA_12
			// 1.2.3". The order is Pr, Sp, Fn.
			string addrs = mTelegramType.ToString() + '_' + mAddress.ToString();
			if (mSubAddress > 0x0)
			{
				addrs += " " + mSubAddress;
			}

			addrs = addrs + " " +
				mPr + '.' + mSp + '.' + mFn;

			return addrs;
		}

		#region ICommunicationParameters Members

		public Guid DriverGuid
		{
			get { return LandisDriver.DriverGUID; }
		}

		public void GetAddressStrings(out string read_address, out string write_address)
		{
			// The read and write addresses are the same string, so reading and writing the point
			// both use one address.
			write_address = read_address = ToString();
		}

		public string ReadAddressString
		{
			get { return this.ToString(); }
		}
		public string WriteAddressString
		{
			get { return this.ToString(); }
		}

		public void SaveCommunicationParametersToXML(XmlWriter text_writer)
		{
			text_writer.WriteElementString("Address", XmlConvert.ToString(mAddress));
			// The sub-address is stored as its numeric code. Convert.ToByte throws
			// OverflowException for a char above 255, so only codes 0 to 255 can be saved.
			text_writer.WriteElementString("SubAddressByte", XmlConvert.ToString(Convert.ToByte(mSubAddress)));
			// Saved under "ConfigAddress"; loading accepts both "ConfigAddress" and "ConfigNumber".
			text_writer.WriteElementString("ConfigAddress", XmlConvert.ToString(mConfigNumber));
			text_writer.WriteElementString("TelegramType", mTelegramType.ToString());
			text_writer.WriteElementString("AdrIndex", m_AdrIndex.ToString());

			text_writer.WriteElementString("Pr", mPr);
			text_writer.WriteElementString("Fn", mFn);
			text_writer.WriteElementString("Sp", mSp);

		}
		public void LoadCommunicationParametersFromXML(XmlReader comm_params_reader)
		{
			// Every field is reset first. An element that is missing, empty or fails to parse
			// therefore leaves its default (0, PA or an empty string) rather than a value from an
			// earlier load.
			mAddress = 0;
			mSubAddress = (char)0x0;
			mConfigNumber = 0;
			mTelegramType = TelegramType.PA;
			m_AdrIndex = 0;

			mPr = "";
			mFn = "";
			mSp = "";

			while (Auxiliary.ReadAndMoveToContent(comm_params_reader))
			{
				// Empty elements such as <Pr/> are skipped, so their fields keep the defaults.
				if (comm_params_reader.NodeType == XmlNodeType.Element && !comm_params_reader.IsEmptyElement)
				{
					switch (comm_params_reader.LocalName)
					{
						case "Address":
							try { mAddress = XmlConvert.ToInt32(comm_params_reader.ReadString()); }
							catch { }
							break;
						// The sub-address is accepted either as a character (SubAddress) or as its
						// numeric code (SubAddressByte). If both appear, the later element wins.
						case "SubAddress":
							try { mSubAddress = XmlConvert.ToChar(comm_params_reader.ReadString()); }
							catch { }
							break;
						case "SubAddressByte":
							try { mSubAddress = (char)XmlConvert.ToByte(comm_params_reader.ReadString()); }
							catch { }
							break;
						case "ConfigNumber":
						case "ConfigAddress":
							try { mConfigNumber = XmlConvert.ToInt32(comm_params_reader.ReadString()); }
							catch { }
							break;
						case "TelegramType":
							// If parsing throws, the telegram type stays PA.
							try { mTelegramType = (TelegramType)Auxiliary.EnumParse(typeof(TelegramType), comm_params_reader.ReadString()); }
							catch { }
							break;
						case "AdrIndex":
							try { m_AdrIndex = XmlConvert.ToInt32(comm_params_reader.ReadString()); }
							catch { m_AdrIndex = 0; }
							break;
						case "Pr":
							try { mPr = comm_params_reader.ReadString(); }
							catch { }
							break;
						case "Fn":
							try { mFn = comm_params_reader.ReadString(); }
							catch { }
							break;
						case "Sp":
							try { mSp = comm_params_reader.ReadString(); }
							catch { }
							break;
					}
				}
				// Reading stops at the closing CommParams tag, so elements after this block are
				// left for the caller. Without that tag the loop runs until ReadAndMoveToContent
				// returns false.
				if (comm_params_reader.LocalName == "CommParams" && comm_params_reader.NodeType == XmlNodeType.EndElement)
				{
					return;
				}
			}// while loop
		}

		public ICommunicationParameters CloneCommunicationParameters()
		{
			// The clone gets every addressing field. The string fields share their references
			// rather than being copied.
			LandisHWAddress hwa = new LandisHWAddress();
			hwa.Address = mAddress;
			hwa.SubAddress = this.mSubAddress;

			hwa.ConfigNumber = this.mConfigNumber;
			hwa.TelegramType = this.mTelegramType;
			hwa.AdrIndex = this.m_AdrIndex;

			hwa.Pr = this.Pr;
			hwa.Fn = this.Fn;
			hwa.Sp = this.Sp;


			return hwa;
		}

		public CommunicationDataTypeDescription GetTypeDescription()
		{
			return new CommunicationDataTypeDescription();
		}

		#endregion
	}

	#endregion
}
