/*
 * Holds modulo-chart series options: the period the data is folded over and the line opacity. Both
 * are stored as attributes in the chart namespace.
 */
using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence;

namespace RALROVO.SCADA.Shared.History.Chart.Settings
{
  [SerializationGuid("F7124FD6-F94C-452D-BB85-5FE8B4214A16")]
	public struct ModuloSettings : IRalrovoSerializable
  {
		/// <summary>
		/// Основание модуля
		/// </summary>
		public ModuloChartPeriod ModuloPeriod;

		/// <summary>
		/// Прозрачность линиии (0-255)
		/// </summary>
		public uint Opacity;


    public string DefaultName { get { return "moduloSettings"; } }

    public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); } }

    public void ReadFrom(IReader reader)
		{
			ModuloPeriod = reader.ReadValueAsAttribute<ModuloChartPeriod>(Chart.Namespace, "moduloPeriod", ModuloChartPeriod.OneDay);
			// Absent attributes fall back to OneDay and 0. Opacity is not checked against the
			// 0-255 range, so a larger uint value is stored as given.
			Opacity = reader.ReadValueAsAttribute<uint>(Chart.Namespace, "opacity", 0);
    }

    public void WriteTo(IWriter writer)
    {
      writer.WriteValueAsAttribute<ModuloChartPeriod>(Chart.Namespace, "moduloPeriod", ModuloPeriod);
      writer.WriteValueAsAttribute<uint>(Chart.Namespace, "opacity", Opacity);
    }
  }
}
