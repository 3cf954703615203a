/*
 * Definition core of a data point, holding a log channel number plus a data update channel and a
 * driver, both read polymorphically. A channel or driver that fails to deserialize is stored as
 * null instead of aborting the read. WriteTo then omits that element, so the rest of the
 * definition still round-trips.
 */
using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

namespace RALROVO.Vision.Proxy.Shared.VisionDataModel
{
	[SerializationGuid("BD5B130D-FAEE-47ad-8498-EA4A80DA4876")]
	public class DpDefinitionCore : DPCore
	{
		private int m_LogChannel;

		private IDataUpdateChannel m_Channel;

		private IDataUpdatingDriver m_Driver;

		public int LogChannel => m_LogChannel;

		public IDataUpdateChannel Channel => m_Channel;

		public IDataUpdatingDriver Driver => m_Driver;

		public override CORE_CLASS CoreClass => CORE_CLASS.CC_DEFINITION;

		public override void ReadFrom(IReader reader)
		{
			base.ReadFrom(reader);
			m_LogChannel = reader.ReadValueAsAttribute("http://dev.vendor.example/vision-proxy", "logChannel", 0);
			// Each object has its own try block, so a failure on the channel does not stop the
			// driver from being read.
			try
			{
				m_Channel = (reader.ReadAbstractObject("http://dev.vendor.example/vision-proxy", "channel") as IDataUpdateChannel);
			}
			catch (Exception)
			{
				m_Channel = null;
			}
			try
			{
				m_Driver = (reader.ReadAbstractObject("http://dev.vendor.example/vision-proxy", "driver") as IDataUpdatingDriver);
			}
			catch (Exception)
			{
				m_Driver = null;
			}
		}

		public override void WriteTo(IWriter writer)
		{
			base.WriteTo(writer);
			writer.WriteValueAsAttribute("http://dev.vendor.example/vision-proxy", "logChannel", m_LogChannel);
			if (m_Channel != null)
			{
				writer.WriteAbstractObject("http://dev.vendor.example/vision-proxy", "channel", m_Channel);
			}
			if (m_Driver != null)
			{
				writer.WriteAbstractObject("http://dev.vendor.example/vision-proxy", "driver", m_Driver);
			}
		}
	}
}
