/*
 * Wraps the list of Serie objects stored under a seriesList element. The list stays null until
 * ReadFrom fills it.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Shared.History.Chart
{
	[SerializationGuid("1392999F-4EB5-4E6F-9F11-838ED79B40BF")]
	public class Series : IRalrovoSerializable
	{
		private List<Serie> m_SeriesList;

		public List<Serie> SeriesList
		{
			get { return this.m_SeriesList; }
		}
		public Series()
		{

		}

		#region IRalrovoSerializable Members

		public string DefaultName => "series";

		public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

		public void ReadFrom(IReader reader)
		{
			// The cast requires the reader to return a List<Serie>; any other IList implementation
			// throws InvalidCastException.
			this.m_SeriesList = (List<Serie>)reader.ReadListOfObjects<Serie>(ChartFile.XmlNamespace, "seriesList", "serie");
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteListOfObjects<Serie>(ChartFile.XmlNamespace, "seriesList", "serie", this.m_SeriesList);
		}

		#endregion
	}
}
