/*
 * Settings for a modulo chart: a ModuloChartPeriod and an unsigned opacity, both stored as
 * attributes in the chart file namespace.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Shared.History.Chart.Settings
{
	[SerializationGuid("F7124FD6-F94C-452D-BB85-5FE8B4214A16")]
	public struct ModuloSettings : IRalrovoSerializable
	{
		public ModuloChartPeriod ModuloPeriod;
		public uint Opacity;

		#region Serialization

		public string DefaultName
		{
			get
			{
				return "moduloSettings";
			}
		}

		public Guid TypeId
		{
			get
			{
				return SerializationGuidAttribute.GetTypeGuid(this.GetType());
			}
		}

		public void ReadFrom(IReader reader)
		{
			this.ModuloPeriod = reader.ReadValueAsAttribute<ModuloChartPeriod>(ChartFile.XmlNamespace, "moduloPeriod", ModuloChartPeriod.OneDay);
			// A missing period falls back to OneDay and a missing opacity to 0. The uint type
			// keeps opacity from being negative.
			this.Opacity = reader.ReadValueAsAttribute<uint>(ChartFile.XmlNamespace, "opacity", (uint)0);
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute<ModuloChartPeriod>(ChartFile.XmlNamespace, "moduloPeriod", this.ModuloPeriod);
			writer.WriteValueAsAttribute<uint>(ChartFile.XmlNamespace, "opacity", this.Opacity);
		}

		#endregion
	}
}
