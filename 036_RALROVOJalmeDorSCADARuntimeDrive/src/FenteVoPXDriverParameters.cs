/*
 * Holds the three FenteVo PX driver settings, each with editor attributes that give its range,
 * default and display text. The driver reads these settings, and the protocol layer also rewrites
 * PauseBetweenRequests while it works. XML and persistence calls are handed on to the legacy
 * serialization helper.
 */
using System;
using System.Drawing.Design;

using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.FenteVoPX
{
	///	<summary>
	/// Driver Parameters
	///	</summary>
	public partial class FenteVoPXDriverParameters : IDriverParameters
	{
		/// <summary>
		/// Each call builds a throwaway FenteVoPXDriver, whose constructor only creates another
		/// parameters object, and passes it to the helper together with this instance.
		/// </summary>
		public void LoadFromXML(System.Xml.XmlReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.LoadParameters(new FenteVoPXDriver(), this, reader);
		public void SaveToXML(System.Xml.XmlWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.SaveParameters(new FenteVoPXDriver(), this, writer);
		public string DefaultName => "fenteVoPXDriverParameters";
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
		public System.Guid TypeId => GetType().GUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
		public FenteVoPXDriverParameters()
		{
		}

		/// <summary>
		/// In milliseconds: SendRequestAndWaitForResponse adds it to the current time as the reply
		/// deadline. The 0 to 10000 range is only declared for the editor; the setter does not
		/// clamp.
		/// </summary>
		[UInt16Value(Minimum = 0, Maximum = 10000, IsDefault = 2000, IsRequired = false)]
		[DisplayName("Response Timeout", StringID = "TXT_RESPONSE_TIMEOUT")]
		[Description("Controller response timeout", StringID = "TXT_RESPONSE_TIMEOUT_DESCR")]
		[Category("FenteVo", StringID = "TXT_CATEGORY_FENTEVO")]
		[Editor(typeof(UInt16Editor), typeof(UITypeEditor))]
		[DefaultValue(false)]
		public ushort ResponseTimeout
		{
			get
			{
				return m_ResponseTimeout;
			}

			set
			{
				m_ResponseTimeout = value;
			}
		}

		/// <summary>
		/// In milliseconds, slept by UpdateItem between building and sending. The protocol layer
		/// resets it to DefaultPauseBetweenRequests for each telegram and multiplies it by 2.5
		/// after a send failure or timeout, so 300 becomes 750.
		/// </summary>
		[UInt16Value(Minimum = 0, Maximum = 10000, IsDefault = 300, IsRequired = false)]
		[DisplayName("Pause Between Requests", StringID = "TXT_PAUSE_BETWEEN_REQUESTS")]
		[Description("Pause between requests", StringID = "TXT_PAUSE_BETWEEN_REQUESTS_DESCR")]
		[Category("FenteVo", StringID = "TXT_CATEGORY_FENTEVO")]
		[Editor(typeof(UInt16Editor), typeof(UITypeEditor))]
		[DefaultValue(false)]
		public ushort PauseBetweenRequests
		{
			get
			{
				return m_PauseBetweenRequests;
			}

			set
			{
				m_PauseBetweenRequests = value;
			}
		}

		/// <summary>
		/// Checking the first variable in controller
		/// </summary>
		[BooleanValue(false, false)]
		[DisplayName("Check Configuration", StringID = "TXT_CHECK_CONFIGURATION")]
		[Description("Checking the first variable in controller", StringID = "TXT_CHECK_CONFIGURATION_DESCR")]
		[Category("FenteVo", StringID = "TXT_CATEGORY_FENTEVO")]
		[Editor(typeof(BooleanEditor), typeof(UITypeEditor))]
		[DefaultValue(false)]
		public bool CheckConfigurationIntegrity
		{
			// When true, UpdateItem runs the once-per-controller CRC and firmware check and
			// consults its cached result. When false, m_AllowedHosts is never read.
			get
			{
				return m_CheckConfigurationIntegrity;
			}

			set
			{
				m_CheckConfigurationIntegrity = value;
			}
		}

		#region Private members
		/// <summary>
		/// The three fields start from their Default constants, so a new object is usable before
		/// any XML is loaded.
		/// </summary>
		private UInt16 m_ResponseTimeout = DefaultResponseTimeout;
		private UInt16 m_PauseBetweenRequests = DefaultPauseBetweenRequests;
		private bool m_CheckConfigurationIntegrity = DefaultCheckConfigurationIntegrity;
		#endregion
	}
}
