/*
 * Holds a chart's identity, a Guid and a display name, and persists both as attributes through the
 * serialization framework. The name can change after construction through Rename but the Id
 * cannot. A chart read back without an id is rejected, and charts sort by Id alone.
 */
using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;

namespace RALROVO.SCADA.Shared.History.Chart
{
	[SerializationGuid("5BA0F720-C2F7-4E8F-872C-1609FC529189")]
	public class Chart : IRalrovoSerializable, IComparable
	{
		#region Private members

		/// <summary>
		/// Guid.Empty after the parameterless constructor until ReadFrom sets it.
		/// </summary>
		private Guid m_Id;
		private string m_Name;

		#endregion

		#region Public properties

		public Guid Id
		{
			get { return this.m_Id; }
		}

		public string Name
		{
			get { return this.m_Name; }
		}

		public void Rename(string newName)
		{
			this.m_Name = newName;
		}

		#endregion

		#region Constructor
		public Chart() 
		{ 
		}
		public Chart(Guid id, string name)
		{
			this.m_Id = id;
			this.m_Name = name;
		}
		#endregion

		#region IRalrovoSerializable Members

		public string DefaultName
		{
			get { return "projectChart"; }
		}

		public Guid TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
		}

		public void ReadFrom(IReader reader)
		{
			m_Id = reader.ReadValueAsAttribute<Guid>("http://dev.vendor.example/scada/charts", "id", Guid.Empty);
			m_Name = reader.ReadValueAsAttribute<string>("http://dev.vendor.example/scada/charts", "name", string.Empty).InternSafe();

			// Checked after both reads, so a missing id fails the load even though the name has
			// already been assigned.
			if (m_Id == Guid.Empty) throw new ArgumentException("Project.ReadFrom(): invalid project's id.");
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute<Guid>("http://dev.vendor.example/scada/charts", "id", m_Id);
			writer.WriteValueAsAttribute<string>("http://dev.vendor.example/scada/charts", "name", m_Name);
			// ReadFrom never reads this version back.
			writer.WriteValueAsAttribute<string>("http://dev.vendor.example/scada/charts", "assemblyVersion", VersionInfo.GetEntryAssemblyVersion("ASP.NET generated"));
		}
		#endregion
		#region IComparable Members

		public int CompareTo(object obj)
		{
			Chart other = obj as Chart;

			// Any non-Chart argument, null included, yields 1, so this chart sorts after it.
			if (other != null)
				return this.m_Id.CompareTo(other.m_Id);
			else
				return 1;
		}
		#endregion
	}
}
