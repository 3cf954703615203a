/*
 * Maps string values of a series to drawing levels. Each state pairs a text with the level it is
 * drawn at, and StringSettings keeps the list of states. The list is stored as a "states" element
 * that holds one "state" element per entry.
 */
using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence;
using System.Collections.Generic;
using RALROVO.Core.Utility;

namespace RALROVO.SCADA.Shared.History.Chart.Settings
{
  [SerializationGuid("F05D7961-0E1D-404E-A778-3CF5CA1383A6")]
	public struct StringChartMappingState : IRalrovoSerializable
	{
		/// <summary>
		/// Текст состояния.
		/// </summary>
		public string Text;

		/// <summary>
		/// Уровень, на котором нарисуется состояние.
		/// </summary>
		public int Level;


    public string DefaultName { get { return "state"; } }

    public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); } }

    public void ReadFrom(IReader reader)
		{
			// The text defaults to an empty string and is passed through InternSafe before it is
			// stored.
			Text = reader.ReadValueAsAttribute<string>(Chart.Namespace, "text", "").InternSafe();
			Level = reader.ReadValueAsAttribute<int>(Chart.Namespace, "level", 0);
    }

    public void WriteTo(IWriter writer)
    {
      writer.WriteValueAsAttribute<string>(Chart.Namespace, "text", Text);
      writer.WriteValueAsAttribute<int>(Chart.Namespace, "level", Level);
    }
  }


  [SerializationGuid("B8EC1E35-477A-4944-861B-C193EB5D308A")]
	public struct StringSettings : IRalrovoSerializable
	{
		public List<StringChartMappingState> States;


    public string DefaultName { get { return "stringSettings"; } }

    public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); } }

    public void ReadFrom(IReader reader)
		{
			// The cast requires the reader to return a List instance. A null result passes through
			// the cast and leaves States null.
			States = (List<StringChartMappingState>)reader.ReadListOfObjects<StringChartMappingState>(Chart.Namespace, "states", "state");
    }

    public void WriteTo(IWriter writer)
    {
			// When States is null, nothing is written, so no states element appears.
			if (States != null)
				writer.WriteListOfObjects(Chart.Namespace, "states", "state", States);
    }
  }
}
