using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

using RALROVO.Core.Persistence.Serialization;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
#if JALMEDOR_RUNTIME_DRIVERS
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.AlvoTix;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.SSCP;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.RcLink;
#endif
using System.Drawing;
#if JALMEDOR_RUNTIME_DRIVERS
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.SBus;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Zalrator;
#endif

namespace RALROVO.Vision.Proxy.Shared.VisionDataModel
{
	/// <summary>
	/// Settings of one direct driver connection, persisted as attributes plus the driver's own XML
	/// block.
	/// </summary>
	[SerializationGuid ("94957345-1FB5-4ada-B29C-85106B7CCE13")]
	public class DpInterfaceCommParams : IRalrovoSerializable
	{
		public enum DateTimeKindTreatment
		{
			UTC,
			Local
		};

		Guid m_TypeId;
		int m_AssignedChannel;
		ICommunicationParameters m_CommParams;
		DateTimeKindTreatment m_DateTimeKind;

		public int AssignedChannel
		{
			get
			{
				return m_AssignedChannel;
			}
		}

		public ICommunicationParameters CommParams
		{
			get
			{
				return m_CommParams;
			}
		}

		public DateTimeKindTreatment DateTimeKind
		{
			get
			{
				return m_DateTimeKind;
			}
		}

		public DpInterfaceCommParams ()
		{
		}

		#region IRalrovoSerializable Members

		public string DefaultName
		{
			get
			{
				return "commParams";
			}
		}


		public void ReadFrom (IReader reader)
		{
			// Missing attributes fall back to Guid.Empty, channel -1 and Local time treatment.
			m_TypeId = reader.ReadValueAsAttribute<Guid> ("http://scada.example/vision-proxy", "type", Guid.Empty);
			m_AssignedChannel = reader.ReadValueAsAttribute<int> ("http://scada.example/vision-proxy", "assignedChannel", -1);
			m_DateTimeKind = reader.ReadValueAsAttribute<DateTimeKindTreatment> ("http://scada.example/vision-proxy", "dateTimeKind", DateTimeKindTreatment.Local);

			m_CommParams = null;
			// m_TypeId picks the address class. A GUID matching none of the drivers leaves
			// CommParams null, and WriteTo then writes only the three attributes. Each branch
			// opens its own XmlReader and disposes it once the parameters are loaded.
#if JALMEDOR_RUNTIME_DRIVERS // the JalmeDor runtime drivers are not in the library: every GUID reads as unknown
			if (m_TypeId == AlvoTixNativeDriver.DriverGUID)
			{
				m_CommParams = new AlvoTixHWAddress ();
				using (XmlReader xmlReader = reader.CreateReader<XmlReader> ())
				{
					m_CommParams.LoadCommunicationParametersFromXML (xmlReader);
				}
			}
			if (m_TypeId == SSCPDriver.DriverGUID)
			{
				m_CommParams = new SSCPHWAddress ();
				using (XmlReader xmlReader = reader.CreateReader<XmlReader> ())
				{
					m_CommParams.LoadCommunicationParametersFromXML (xmlReader);
				}
			}
			if (m_TypeId == ModbusUpdateDriver.DriverGUID)
			{
				m_CommParams = new ModbusHWAddress ();
				using (XmlReader xmlReader = reader.CreateReader<XmlReader> ())
				{
					m_CommParams.LoadCommunicationParametersFromXML (xmlReader);
				}
			}
			if (m_TypeId == RcLinkNativeDriver.DriverGUID)
			{
				m_CommParams = new RcLinkHWAddress ();
				using (XmlReader xmlReader = reader.CreateReader<XmlReader> ())
				{
					m_CommParams.LoadCommunicationParametersFromXML (xmlReader);
				}
			}
			if (m_TypeId == SBusDriver.DriverGUID)
			{
				m_CommParams = new SBusHwAddress ();
				using (XmlReader xmlReader = reader.CreateReader<XmlReader> ())
				{
					m_CommParams.LoadCommunicationParametersFromXML (xmlReader);
				}
			}
			if (m_TypeId == ZalratorDriver.DriverGUID)
			{
				m_CommParams = new ZalratorHWAddress();
				using (XmlReader xmlReader = reader.CreateReader<XmlReader>())
				{
					m_CommParams.LoadCommunicationParametersFromXML(xmlReader);
				}
			}
#endif
		}


		public void WriteTo (IWriter writer)
		{
			writer.WriteValueAsAttribute<Guid> ("http://scada.example/vision-proxy", "type", m_TypeId);
			writer.WriteValueAsAttribute<int> ("http://scada.example/vision-proxy", "assignedChannel", m_AssignedChannel);
			writer.WriteValueAsAttribute<DateTimeKindTreatment> ("http://scada.example/vision-proxy", "dateTimeKind", m_DateTimeKind);
			if (m_CommParams != null)
			{
				using (XmlWriter xmlWriter = writer.CreateWriter<XmlWriter> ())
				{
					m_CommParams.SaveCommunicationParametersToXML (xmlWriter);
				}
			}
		}


		/// <summary>
		/// This is the serialization GUID of this class, not m_TypeId. m_TypeId holds the driver
		/// GUID that is written as the "type" attribute and picks the address class in ReadFrom.
		/// </summary>
		public Guid TypeId
		{
			get
			{
				return SerializationGuidAttribute.GetTypeGuid (GetType ());
			}
		}

		#endregion
	}

	/// <summary>
	/// Common data of a data point interface. Subclasses call the base ReadFrom/WriteTo first and
	/// then add their own value.
	/// </summary>
	public abstract class DpInterface : IRalrovoSerializable
	{
		public int Number
		{
			get
			{
				return m_Number;
			}
		}

		public DpInterface.INTERFACE_TYPE Type
		{
			get
			{
				return m_Type;
			}
		}

		public string Description
		{
			get
			{
				return m_Description;
			}
		}

		public string Param1
		{
			get
			{
				return m_Param1;
			}
		}

		public string Param2
		{
			get
			{
				return m_Param2;
			}
		}

		public bool AlrChk
		{
			get
			{
				return m_AlrChk;
			}
		}

		public DpInterfaceCommParams CommParams
		{
			get
			{
				return m_CommParams;
			}
		}

		public RcAddr? RcAddr
		{
			get
			{
				return m_RcAddr;
			}
		}

		#region private data
		int m_Number;
		INTERFACE_TYPE m_Type;
		string m_Description;
		bool m_AlrChk;
		string m_Param1;
		string m_Param2;
		DpInterfaceCommParams m_CommParams;
		RcAddr? m_RcAddr;
		#endregion

		/// <summary>
		/// These defaults apply only until ReadFrom runs, which uses "???" for a missing
		/// description and params.
		/// </summary>
		public DpInterface ()
		{
			m_Number = 0;
			m_Type = INTERFACE_TYPE.IT_CONST;
			m_Description = "???";
			m_Param1 = m_Param2 = string.Empty;
			m_AlrChk = false;
		}

		public override string ToString ()
		{
			return string.Format ("[{0}] - {1}", m_Number, m_Description);
		}

		#region IRalrovoSerializable Members

		public virtual string DefaultName
		{
			get
			{
				return "i";
			}
		}

		public virtual void ReadFrom (IReader reader)
		{
			m_Number = reader.ReadValueAsAttribute<int> ("http://scada.example/vision-proxy", "nr", 0);
			m_Type = reader.ReadValueAsAttribute<DpInterface.INTERFACE_TYPE> ("http://scada.example/vision-proxy", "type", INTERFACE_TYPE.IT_CONST);
			m_Description = reader.ReadValueAsAttribute<string> ("http://scada.example/vision-proxy", "desc", "???");
			m_AlrChk = reader.ReadValueAsAttribute<bool> ("http://scada.example/vision-proxy", "alrChk", false);
			// Missing par1/par2 attributes read as "???", whereas a newly constructed instance
			// holds empty strings.
			m_Param1 = reader.ReadValueAsAttribute<string> ("http://scada.example/vision-proxy", "par1", "???");
			m_Param2 = reader.ReadValueAsAttribute<string> ("http://scada.example/vision-proxy", "par2", "???");
			// Both are reset first so a reused instance keeps no address from an earlier read.
			// Only IT_DIRECT reads commParams and only IT_RC reads rcAddr; IT_CONST reads neither.
			m_CommParams = null;
			m_RcAddr = null;
			switch (m_Type)
			{
				case INTERFACE_TYPE.IT_DIRECT:
					m_CommParams = reader.ReadObject<DpInterfaceCommParams> ("http://scada.example/vision-proxy", "commParams");
					break;
				case INTERFACE_TYPE.IT_RC:
					m_RcAddr = reader.ReadObject<RcAddr> ("http://scada.example/vision-proxy", "rcAddr");
					break;
			}
		}


		public virtual void WriteTo (IWriter writer)
		{
			writer.WriteValueAsAttribute<int> ("http://scada.example/vision-proxy", "nr", m_Number);
			writer.WriteValueAsAttribute<INTERFACE_TYPE> ("http://scada.example/vision-proxy", "type", m_Type);
			writer.WriteValueAsAttribute<string> ("http://scada.example/vision-proxy", "desc", m_Description);
			writer.WriteValueAsAttribute<string> ("http://scada.example/vision-proxy", "par1", m_Param1);
			writer.WriteValueAsAttribute<string> ("http://scada.example/vision-proxy", "par2", m_Param2);
			writer.WriteValueAsAttribute<bool> ("http://scada.example/vision-proxy", "alrChk", m_AlrChk);
			// Each child is written whenever it is present, whatever m_Type is. ReadFrom reads
			// back only the one that matches the type.
			if (m_CommParams != null)
			{
				writer.WriteObject ("http://scada.example/vision-proxy", "commParams", m_CommParams);
			}
			if (m_RcAddr != null)
			{
				writer.WriteObject ("http://scada.example/vision-proxy", "rcAddr", (RcAddr)m_RcAddr);
			}
		}

		/// <summary>
		/// DpInterface carries no SerializationGuid itself. GetType() yields the concrete subclass,
		/// and that subclass's attribute supplies the id.
		/// </summary>
		public Guid TypeId
		{
			get
			{
				return SerializationGuidAttribute.GetTypeGuid (GetType ());
			}
		}

		#endregion

		/// <summary>
		/// The explicit numbers keep each member's value fixed if members are reordered or added.
		/// </summary>
		public enum INTERFACE_TYPE
		{
			IT_DIRECT = 0,
			IT_RC = 1,
			IT_CONST = 2
		};
	}


	/// <summary>
	/// Two string identifiers stored as attributes; both read as empty when missing.
	/// </summary>
	[SerializationGuid ("6A565E92-653F-458A-B86F-D655A5641F29")]
	public class DpAlvoTixRtHistProperties : IRalrovoSerializable
	{
		string m_VariableGuid;
		string m_AlvoTixRtId;

		public string VariableGuid
		{
			get
			{
				return m_VariableGuid;
			}

			set
			{
				m_VariableGuid = value;
			}
		}

		public string AlvoTixRtId
		{
			get
			{
				return m_AlvoTixRtId;
			}

			set
			{
				m_AlvoTixRtId = value;
			}
		}

		public DpAlvoTixRtHistProperties ()
		{
		}

		#region IRalrovoSerializable Members

		public string DefaultName
		{
			get
			{
				return "dpAlvoTixRtHistProperties";
			}
		}


		public void ReadFrom (IReader reader)
		{
			m_VariableGuid = reader.ReadValueAsAttribute<string> ("http://scada.example/vision-proxy", "variableGuid", "");
			m_AlvoTixRtId = reader.ReadValueAsAttribute<string> ("http://scada.example/vision-proxy", "alvoTixRtId", "");
		}


		public Guid TypeId
		{
			get
			{
				return SerializationGuidAttribute.GetTypeGuid (GetType ());
			}
		}


		public void WriteTo (IWriter writer)
		{
			writer.WriteValueAsAttribute<string> ("http://scada.example/vision-proxy", "variableGuid", m_VariableGuid, "");
			writer.WriteValueAsAttribute<string> ("http://scada.example/vision-proxy", "alvoTixRtId", m_AlvoTixRtId, "");
		}

		#endregion
	}

	/// <summary>
	/// Placeholder core reporting CC_UNKNOWN. It adds no persisted data beyond what DPCore handles.
	/// </summary>
	[SerializationGuid ("B4ACA5DA-6128-49dc-A99E-CBBC93447C98")]
	public class DpUnknownCore : DPCore
	{
		#region DPCore functionality
		public DpUnknownCore ()
		{
		}

		public override CORE_CLASS CoreClass
		{
			get
			{
				return CORE_CLASS.CC_UNKNOWN;
			}
		}
		#endregion
	}


	[SerializationGuid ("BC906C9B-EE9D-46b3-B7B7-814D28692E4B")]
	public class DpRegTimeInterface : DpInterface
	{
		#region private data
		uint m_Value;
		byte m_DayOfWeek;
		#endregion

		public byte DayOfWeek
		{
			get
			{
				return m_DayOfWeek;
			}
			set
			{
				m_DayOfWeek = value;
			}
		}

		public uint Value
		{
			get
			{
				return m_Value;
			}
			set
			{
				m_Value = value;
			}
		}

		#region Constructor
		public DpRegTimeInterface ()
		{
		}
		#endregion



		public override void ReadFrom (IReader reader)
		{
			// Base attributes and child objects come first, then dayOfWeek and value. WriteTo
			// keeps the same order.
			base.ReadFrom (reader);

			m_DayOfWeek = reader.ReadValueAsAttribute<byte> ("http://scada.example/vision-proxy", "dayOfWeek", (byte)0);
			m_Value = reader.ReadValueAsAttribute<uint> ("http://scada.example/vision-proxy", "value", 0);
		}

		public override void WriteTo (IWriter writer)
		{
			base.WriteTo (writer);

			writer.WriteValueAsAttribute<byte> ("http://scada.example/vision-proxy", "dayOfWeek", m_DayOfWeek);
			writer.WriteValueAsAttribute<uint> ("http://scada.example/vision-proxy", "value", m_Value);
		}
	}

	/// <summary>
	/// Reports CC_SCHEM and adds no persisted data of its own.
	/// </summary>
	[SerializationGuid ("E2C93B63-ECE7-4de6-A46C-677F582297A0")]
	public class DpSchemCore : DPCore
	{
		#region DPCore functionality
		public DpSchemCore ()
		{
		}

		public override DPCore.CORE_CLASS CoreClass
		{
			get
			{
				return CORE_CLASS.CC_SCHEM;
			}
		}
		#endregion

	}

	/// <summary>
	/// Core that carries script source and a class name on top of the DPCore data.
	/// </summary>
	[SerializationGuid ("681D3E16-ADBE-4c9c-90D5-BDCFEEA85BDB")]
	public class DpScriptCore : DPCore
	{
		#region private data
		string m_ClassName;
		string m_Source;
		uint m_SourceLen;
		#endregion

		public string ClassName
		{
			get
			{
				return m_ClassName;
			}
			set
			{
				m_ClassName = value;
			}
		}
		public string Source
		{
			get
			{
				return m_Source;
			}
			set
			{
				m_Source = value;
			}
		}
		public uint SourceLen
		{
			get
			{
				return m_SourceLen;
			}
			set
			{
				m_SourceLen = value;
			}
		}


		#region DPCore functionality
		public DpScriptCore ()
		{
		}

		public override DPCore.CORE_CLASS CoreClass
		{
			get
			{
				return CORE_CLASS.CC_SCRIPT;
			}
		}

		public override void ReadFrom (IReader reader)
		{
			base.ReadFrom (reader);
			m_SourceLen = reader.ReadValueAsAttribute<uint> ("http://scada.example/vision-proxy", "sourceLen", 0);
			m_ClassName = reader.ReadValueAsAttribute<string> ("http://scada.example/vision-proxy", "className", "");
			// Source is stored as element content, not as an attribute, so its line breaks
			// survive. XML attribute-value normalization would turn line breaks and tabs into
			// spaces. SourceLen is kept as stored; nothing here derives it from Source.
			m_Source = reader.ReadValueAsElement<string> ("http://scada.example/vision-proxy", "source", "");
		}

		public override void WriteTo (IWriter writer)
		{
			base.WriteTo (writer);
			writer.WriteValueAsAttribute<uint> ("http://scada.example/vision-proxy", "sourceLen", m_SourceLen);
			writer.WriteValueAsAttribute<string> ("http://scada.example/vision-proxy", "className", m_ClassName);
			writer.WriteValueAsElement<string> ("http://scada.example/vision-proxy", "source", m_Source);
		}
		#endregion
	}



	/// <summary>
	/// Button action that carries one string value as an attribute.
	/// </summary>
	[SerializationGuid ("023C8D11-0B03-45BB-B8FC-B65F7B4C9D1C")]
	public class DpStringInitButtonAction : DpButtonAction
	{
		#region private data
		string m_Value;
		#endregion

		public string Value
		{
			get
			{
				return m_Value;
			}
			set
			{
				m_Value = value;
			}
		}

		#region Constructor
		public DpStringInitButtonAction ()
		{
		}
		#endregion

		public override BUTTON_ACTION ButtonActionClass
		{
			get
			{
				return BUTTON_ACTION.BA_STRING_INIT;
			}
		}

		public override void ReadFrom (IReader reader)
		{
				base.ReadFrom (reader);

			m_Value = reader.ReadValueAsAttribute<string> ("http://scada.example/vision-proxy", "value", "");
		}

		public override void WriteTo (IWriter writer)
		{
			base.WriteTo (writer);

			writer.WriteValueAsAttribute<string> ("http://scada.example/vision-proxy", "value", m_Value);
		}
	}

	/// <summary>
	/// Button action carrying user source code as element text plus its stored length.
	/// </summary>
	[SerializationGuid ("A4B99D96-DFE1-490B-A3E7-070025AA9307")]
	public class DpUserButtonAction : DpButtonAction
	{
		#region private data
		uint m_SourceLen;
		string m_Source;
		#endregion

		public uint SourceLen
		{
			get
			{
				return m_SourceLen;
			}
			set
			{
				m_SourceLen = value;
			}
		}

		public string Source
		{
			get
			{
				return m_Source;
			}
			set
			{
				m_Source = value;
			}
		}

		#region Constructor
		public DpUserButtonAction ()
		{
		}
		#endregion

		public override BUTTON_ACTION ButtonActionClass
		{
			get
			{
				return BUTTON_ACTION.BA_USER_CODE;
			}
		}

		public override void ReadFrom (IReader reader)
		{
			base.ReadFrom (reader);
			m_SourceLen = reader.ReadValueAsAttribute<uint> ("http://scada.example/vision-proxy", "sourceLen", 0);
			// The source is stored as element content for the same reason as in DpScriptCore.
			m_Source = reader.ReadValueAsElement<string> ("http://scada.example/vision-proxy", "source", "");
		}

		public override void WriteTo (IWriter writer)
		{
			base.WriteTo (writer);

			writer.WriteValueAsAttribute<uint> ("http://scada.example/vision-proxy", "sourceLen", m_SourceLen);
			writer.WriteValueAsElement<string> ("http://scada.example/vision-proxy", "source", m_Source);
		}
	}

	/// <summary>
	/// Reports CC_TECH and adds no persisted data of its own.
	/// </summary>
	[SerializationGuid ("CD5A7B04-48B6-48f4-968C-9732252FF05F")]
	public class DpTechCore : DPCore
	{
		#region DPCore functionality
		public DpTechCore ()
		{
		}

		public override DPCore.CORE_CLASS CoreClass
		{
			get
			{
				return CORE_CLASS.CC_TECH;
			}
		}

		#endregion
	}

	/// <summary>
	/// Reports CC_TIME_PROG and adds no persisted data of its own.
	/// </summary>
	[SerializationGuid ("1CE978DF-E1C6-45f0-8549-E8459FB7DA7D")]
	public class DpTimeProgCore : DPCore
	{
		#region DPCore functionality
		public DpTimeProgCore ()
		{
		}

		public override CORE_CLASS CoreClass
		{
			get
			{
				return CORE_CLASS.CC_TIME_PROG;
			}
		}
		#endregion
	}

	/// <summary>
	/// Reports CC_REGTIME and adds no persisted data of its own.
	/// </summary>
	[SerializationGuid ("F8A58BF9-3FDB-40bd-88B4-B0E345D69A5E")]
	public class DpRegTimeCore : DPCore
	{
		#region DPCore functionality
		public DpRegTimeCore ()
		{
		}

		public override CORE_CLASS CoreClass
		{
			get
			{
				return CORE_CLASS.CC_REGTIME;
			}
		}

		#endregion
	}

	/// <summary>
	/// Interface whose value is a single string attribute.
	/// </summary>
	[SerializationGuid ("B25E31FC-DE89-46c4-9B7F-3C26925695D2")]
	public class DpStringInterface : DpInterface
	{
		private string m_Value;

		public string Value
		{
			get
			{
				return m_Value;
			}
			set
			{
				m_Value = value;
			}
		}

		#region Constructor
		public DpStringInterface ()
		{
		}
		#endregion

		public override void ReadFrom (IReader reader)
		{
			base.ReadFrom (reader);
			m_Value = reader.ReadValueAsAttribute<string> ("http://scada.example/vision-proxy", "value", "");

			// Tabs are restored only when the reader has SerializationParameters with PreserveTabs
			// set to true. With no parameters the value stays exactly as read.
			bool PreserveTabs = (reader.SerializationParameters!=null) ? reader.SerializationParameters.GetData<bool> ("PreserveTabs", false) : false;

			if (PreserveTabs) 
			{
				// The literal escape text becomes control characters, e.g. "A&#x09;B" becomes
				// "A\tB". WriteTo does no reverse mapping and writes m_Value unchanged.
				m_Value = m_Value.Replace ("&#x09;", "\t");
				m_Value = m_Value.Replace ("&#x0A;", "\n");
				m_Value = m_Value.Replace ("&#x0D;", "\r");
			}
		}

		public override void WriteTo (IWriter writer)
		{
			base.WriteTo (writer);
			writer.WriteValueAsAttribute<string> ("http://scada.example/vision-proxy", "value", m_Value);
		}
	}

	/// <summary>
	/// Interface whose value is a weekly program made of days, each holding a list of switch times.
	/// </summary>
	[SerializationGuid ("73FD9139-B232-454e-82AD-7FF09959F735")]
	public class DpTimeProgInterface : DpInterface
	{
		#region private data
		TimeProgValue m_Value;
		#endregion

		public TimeProgValue Value
		{
			get
			{
				return m_Value;
			}
			set
			{
				m_Value = value;
			}
		}


		#region Constructor
		/// <summary>
		/// Starts with an empty day list so Value is not null after construction.
		/// </summary>
		public DpTimeProgInterface ()
		{
			m_Value = new TimeProgValue ();
		}
		#endregion



		public override void ReadFrom (IReader reader)
		{
			base.ReadFrom (reader);

			// Replaces the empty value created in the constructor.
			m_Value = reader.ReadObject<TimeProgValue> ("http://scada.example/vision-proxy", "value");
		}

		public override void WriteTo (IWriter writer)
		{
			base.WriteTo (writer);

			writer.WriteObject ("http://scada.example/vision-proxy", "value", m_Value);
		}

		[SerializationGuid ("CAD8B0C7-D00B-4358-9D9E-C014FF8EDD7A")]
		public class TimeProgValue : IRalrovoSerializable
		{
			[SerializationGuid ("F03D7303-36DB-4C11-95C8-B73DDBE7B129")]
			public class TimeProgDay : IRalrovoSerializable
			{
				[SerializationGuid ("D31089F0-992C-4407-8BA8-BF1EF0F56B56")]
				public class TimeProgSwitch : IRalrovoSerializable
				{
					/// <summary>
					/// Hour, Minute and Second are not range checked; they are stored as read.
					/// </summary>
					public byte Hour;
					public byte Minute;
					public byte Second;
					public uint Func;
					public bool Functional;
					/// <summary>
					/// Desc is neither written nor read by this class.
					/// </summary>
					public string Desc;
					public uint Number;
					public Color Color;

					#region IRalrovoSerializable Members

					public string DefaultName
					{
						get
						{
							return "time";
						}
					}

					public Guid TypeId
					{
						get
						{
							return SerializationGuidAttribute.GetTypeGuid (GetType ());
						}
					}

					public void ReadFrom (IReader reader)
					{
						Number = reader.ReadValueAsAttribute<uint> ("http://scada.example/vision-proxy", "nr", 0);
						Hour = reader.ReadValueAsAttribute<byte> ("http://scada.example/vision-proxy", "hour", 0);
						Minute = reader.ReadValueAsAttribute<byte> ("http://scada.example/vision-proxy", "minute", 0);
						Second = reader.ReadValueAsAttribute<byte> ("http://scada.example/vision-proxy", "second", 0);
						Func = reader.ReadValueAsAttribute<uint> ("http://scada.example/vision-proxy", "func", 0);
						Functional = reader.ReadValueAsAttribute<bool> ("http://scada.example/vision-proxy", "functional", false);
						// A missing color reads as Color.Empty.
						Color = reader.ReadValueAsAttribute<Color> ("http://scada.example/vision-proxy", "color", Color.Empty);
					}

					public void WriteTo (IWriter writer)
					{
						writer.WriteValueAsAttribute<uint> ("http://scada.example/vision-proxy", "nr", Number);
						writer.WriteValueAsAttribute<byte> ("http://scada.example/vision-proxy", "hour", Hour);
						writer.WriteValueAsAttribute<byte> ("http://scada.example/vision-proxy", "minute", Minute);
						writer.WriteValueAsAttribute<byte> ("http://scada.example/vision-proxy", "second", Second);
						writer.WriteValueAsAttribute<uint> ("http://scada.example/vision-proxy", "func", Func);
						writer.WriteValueAsAttribute<bool> ("http://scada.example/vision-proxy", "functional", Functional);
						writer.WriteValueAsAttribute<Color> ("http://scada.example/vision-proxy", "color", Color);
					}
					#endregion
				}

				public List<TimeProgSwitch> Times;

				public uint Number;

				public TimeProgDay ()
				{
					Times = new List<TimeProgSwitch> ();
				}

				#region IRalrovoSerializable Members

				public string DefaultName
				{
					get
					{
						return "day";
					}
				}

				public Guid TypeId
				{
					get
					{
						return SerializationGuidAttribute.GetTypeGuid (GetType ());
					}
				}

				public void ReadFrom (IReader reader)
				{
					Number = reader.ReadValueAsAttribute<uint> ("http://scada.example/vision-proxy", "nr", 0);
					// The cast requires the reader to return a List<TimeProgSwitch> or null; any
					// other IList implementation throws InvalidCastException. The result replaces
					// the list created in the constructor.
					Times = (List<TimeProgSwitch>)reader.ReadListOfObjects<TimeProgSwitch> ("http://scada.example/vision-proxy", "times", "time", null);
				}

				public void WriteTo (IWriter writer)
				{
					writer.WriteValueAsAttribute<uint> ("http://scada.example/vision-proxy", "nr", Number);
					writer.WriteListOfObjects<TimeProgSwitch> ("http://scada.example/vision-proxy", "times", "time", Times);
				}
				#endregion
			}
			public List<TimeProgDay> Days;

			public uint CurrentState;
			public sbyte[] Res;

			public TimeProgValue ()
			{
				Days = new List<TimeProgDay> ();
			}

			#region IRalrovoSerializable Members

			public string DefaultName
			{
				get
				{
					return "value";
				}
			}

			public Guid TypeId
			{
				get
				{
					return SerializationGuidAttribute.GetTypeGuid (GetType ());
				}
			}

			public void ReadFrom (IReader reader)
			{
				// The same cast rule applies as for Times. CurrentState and Res are neither
				// written nor read.
				Days = (List<TimeProgDay>)reader.ReadListOfObjects<TimeProgDay> ("http://scada.example/vision-proxy", "days", "day", null);
			}

			public void WriteTo (IWriter writer)
			{
				writer.WriteListOfObjects<TimeProgDay> ("http://scada.example/vision-proxy", "days", "day", Days);
			}
			#endregion
		}
	}

	public class GraphTemplate : IRalrovoSerializable
	{
		string m_Name;
		Guid m_Guid;
		List<string> m_AllowedUsers;

		public string Name
		{
			get
			{
				return m_Name;
			}
			set
			{
				m_Name = value;
			}
		}

		public Guid GUID
		{
			get
			{
				return m_Guid;
			}
			set
			{
				m_Guid = value;
			}
		}

		/// <summary>
		/// This returns the live list. Callers add or remove users directly, and WriteTo saves
		/// whatever it holds.
		/// </summary>
		public List<string> AllowedUsers
		{
			get
			{
				return m_AllowedUsers;
			}
		}

		public GraphTemplate ()
		{
			m_AllowedUsers = new List<string> ();
		}

		#region IRalrovoSerializable Members

		public string DefaultName
		{
			get
			{
				return "graphTemplate";
			}
		}

		public Guid TypeId
		{
			get
			{
				return SerializationGuidAttribute.GetTypeGuid (GetType ());
			}
		}

		/// <summary>
		/// The name reads as empty when missing.
		/// </summary>
		public void ReadFrom (IReader reader)
		{
			m_Name = reader.ReadValueAsAttribute<string> ("http://scada.example/vision-proxy", "name", "");
			m_Guid = reader.ReadValueAsAttribute<Guid> ("http://scada.example/vision-proxy", "guid", Guid.Empty);
			// A missing or empty guid is replaced by a fresh one. A template loaded from a file
			// without a guid therefore gets a different id on every load until it is saved.
			if (m_Guid == Guid.Empty)
			{
				m_Guid = Guid.NewGuid ();
			}
			// The list is cleared before adding, so reading into an existing instance replaces the
			// users rather than appending to them. A missing list leaves it empty.
			m_AllowedUsers.Clear ();
			IList<string> users = reader.ReadListOfValues<string> ("http://scada.example/vision-proxy", "allowedUsers", "user");
			if (users != null)
			{
				m_AllowedUsers.AddRange (users);
			}

		}

		public void WriteTo (IWriter writer)
		{
			writer.WriteValueAsAttribute<string> ("http://scada.example/vision-proxy", "name", m_Name);
			writer.WriteValueAsAttribute<Guid> ("http://scada.example/vision-proxy", "guid", m_Guid);
			writer.WriteListOfValues<string> ("http://scada.example/vision-proxy", "allowedUsers", "user", m_AllowedUsers);
		}

		#endregion
	}
}
