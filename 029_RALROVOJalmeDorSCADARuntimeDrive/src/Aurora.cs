/*
 * Defines the per-tag address and the driver-wide settings for the Aurora driver, and persists
 * both through the shared legacy XML serialization helpers. AuroraHWAddress holds a station
 * address, a command and a numeric content value. Its ToString text serves as both the read and
 * the write address string, and its XML save and load methods are the callbacks handed to
 * LegacyXmlSerialization. AuroraDriverParameters keeps timeout and timing values with built-in
 * defaults, and its XML load and save pass a new AuroraDriver instance to the same helpers.
 */
using System;
using System.Xml;

using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Aurora
{
	#region COMMUNICATION PARAMETERS

	public class AuroraHWAddress : ICommunicationParameters
		{
		public string DefaultName => "auroraHWAddress";
		/// <summary>
		/// Reading goes through LoadCommunicationParametersFromXML, so the defaults set there apply
		/// to any element that is absent.
		/// </summary>
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadCommunicationParametersFromXML);
		public System.Guid TypeId => GetType().GUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveCommunicationParametersToXML);
		#region DECLARATIONS

		private int m_Address = 0;
		private Command m_Command;
		private long m_Content = 0;

		// Буфер для ответов
		private byte[] m_Data = new byte[1024];

		#endregion

		#region ICOMMUNICATIONPARAMETERS IMPLEMENTATION

		public int StationAddress
			{
			get
				{
				return m_Address;
				}
			set
				{
				m_Address = value;
				}
			}

		public Command Command
			{
			get
				{
				return m_Command;
				}
			set
				{
				m_Command = value;
				}
			}

		public long Content
			{
			get
				{
				return m_Content;
				}
			set
				{
				m_Content = value;
				}
			}

		#region ICommunicationParameters Members

		public Guid DriverGuid
			{
			get { return AuroraDriver.DriverGUID; }
			}

		/// <summary>
		/// Both outputs get the same text; for example, address 5 with StateRequest and content 0
		/// gives "a005.StateRequest.0".
		/// </summary>
		public void GetAddressStrings(out string read_address, out string write_address)
			{
			read_address = write_address = ToString();
			}

		public string ReadAddressString
			{
			get { return ToString(); }
			}

		public string WriteAddressString
			{
			get { return ToString(); }
			}

		public void SaveCommunicationParametersToXML(XmlWriter text_writer)
			{
			text_writer.WriteElementString("Address", XmlConvert.ToString(m_Address));
			// The command is stored as its integer value, not its name, and the loader casts it
			// back the same way.
			text_writer.WriteElementString("Command", XmlConvert.ToString((int)m_Command));
			text_writer.WriteElementString("Content", XmlConvert.ToString(m_Content));
			}

		/// <summary>
		/// Elements are matched by name, so their order does not matter, and unknown elements are
		/// passed over. A value that fails to parse leaves the default in place.
		/// </summary>
		public void LoadCommunicationParametersFromXML(XmlReader comm_params_reader)
			{
			// Preset default values in case we can't read them from the configuration or they are absent.
			m_Address = 0;
			m_Command = Aurora.Command.StateRequest;
			m_Content = 0;

			while (Auxiliary.ReadAndMoveToContent(comm_params_reader))
				{
				// Empty elements are skipped so that ReadString is never called on them, and those
				// fields keep their defaults.
				if (comm_params_reader.NodeType == XmlNodeType.Element && !comm_params_reader.IsEmptyElement)
					{
					switch (comm_params_reader.LocalName)
						{
						case "Address":
							try
								{
								m_Address = XmlConvert.ToInt32(comm_params_reader.ReadString());
								}
							catch
								{
								}
							break;

						case "Command":
							try
								{
								// The cast accepts any integer, so a number with no named Command
								// member is kept as is and later printed as that number by
								// ToString.
								m_Command = (Command)XmlConvert.ToInt32(comm_params_reader.ReadString());
								}
							catch
								{
								}
							break;

						case "Content":
							try
								{
								m_Content = XmlConvert.ToInt64(comm_params_reader.ReadString());
								}
							catch
								{
								}
							break;
						}
					}

				// Reading stops at the closing CommParams element so that the caller's reader is
				// left at the end of this block.
				if (comm_params_reader.LocalName == "CommParams" && comm_params_reader.NodeType == XmlNodeType.EndElement)
					break;
				}
			}

		/// <summary>
		/// Only the three configured values are copied, and the clone gets its own fresh response
		/// buffer.
		/// </summary>
		public ICommunicationParameters CloneCommunicationParameters()
			{
			AuroraHWAddress clone = new AuroraHWAddress();

			clone.StationAddress = m_Address;
			clone.Command = m_Command;
			clone.Content = m_Content;

			return clone;
			}

		public CommunicationDataTypeDescription GetTypeDescription()
			{
			return new CommunicationDataTypeDescription();
			}

		#endregion

		public override string ToString()
			{
			// The D3 format pads the address to at least three digits, so 7 becomes "a007" while
			// 1234 prints in full.
			return String.Format("a{0:D3}.{1}.{2}", m_Address, m_Command.ToString(), m_Content);
			}

		#endregion
		}

	#endregion

	#region DRIVER PARAMETERS

	public class AuroraDriverParameters : IDriverParameters
		{
		/// <summary>
		/// A new AuroraDriver is created on each call only so that it can be passed to the shared
		/// helper along with this instance.
		/// </summary>
		public void LoadFromXML(System.Xml.XmlReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.LoadParameters(new AuroraDriver(), this, reader);
		public void SaveToXML(System.Xml.XmlWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.SaveParameters(new AuroraDriver(), this, writer);
		public string DefaultName => "auroraDriverParameters";
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
		public System.Guid TypeId => GetType().GUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
		#region DECLARATIONS

		/// <summary>
		/// These defaults stay in effect for any value that is not loaded from the configuration.
		/// </summary>
		private int m_ReadTimeout = 1500;
		private int m_ByteTimeout = 500;
		private uint m_PowerReductionTimeout = 255;
		private uint m_SmoothTime = 16;

		#endregion

		#region PUBLIC PROPERTIES

		public int ReadTimeout
			{
			get { return m_ReadTimeout; }
			set { m_ReadTimeout = value; }
			}

		public int ByteTimeout
			{
			get { return m_ByteTimeout; }
			set { m_ByteTimeout = value; }
			}

		public uint PowerReduction
			{
			get { return m_PowerReductionTimeout; }
			set { m_PowerReductionTimeout = value; }
			}

		public uint SmoothTime
			{
			get { return m_SmoothTime; }
			set { m_SmoothTime = value; }
			}

		#endregion

		#region CONSTRUCTORS

		public AuroraDriverParameters()
			{
			}

		/// <summary>
		/// This copies all four settings, so the new instance does not depend on the source
		/// afterwards. A null argument throws on the first property access.
		/// </summary>
		public AuroraDriverParameters(AuroraDriverParameters auroraParams)
			{
			m_ReadTimeout = auroraParams.ReadTimeout;
			m_ByteTimeout = auroraParams.ByteTimeout;
			m_PowerReductionTimeout = auroraParams.PowerReduction;
			m_SmoothTime = auroraParams.SmoothTime;
			}

		#endregion
		}

	#endregion
	}
