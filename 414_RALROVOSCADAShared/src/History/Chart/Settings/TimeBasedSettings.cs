/*
 * Holds the time alignment of a time-based series as a single "align" attribute in the chart
 * namespace. The attribute falls back to Week when absent.
 */
using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence;

namespace RALROVO.SCADA.Shared.History.Chart.Settings
{
  [SerializationGuid("5EE20318-6791-4819-82F8-619C71CAF5B7")]
  public struct TimeBasedSettings : IRalrovoSerializable
	{
		public ChartTimeAlign Align;


    public string DefaultName { get { return "timeBasedSettings"; } }

    public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); } }

    public void ReadFrom(IReader reader)
    {
      Align = reader.ReadValueAsAttribute<ChartTimeAlign>(Chart.Namespace, "align", ChartTimeAlign.Week);
    }

    public void WriteTo(IWriter writer)
    {
      writer.WriteValueAsAttribute<ChartTimeAlign>(Chart.Namespace, "align", Align);
    }
  }
}
