/*
 * One node of the data point tree: a name, a Guid and a list of child nodes. Children are read and
 * written under the same items and treeItem element names that the tree root uses, so the
 * structure nests to any depth.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Vision.Proxy.Shared.VisionDataModel
{
	[SerializationGuid("888629BC-11F4-4e52-92BD-653678261CEB")]
	public class DataPointTreeItem : IRalrovoSerializable
	{
		private string m_Name;
		private Guid m_Guid;
		private List<DataPointTreeItem> m_SubItems;
		public List<DataPointTreeItem> SubItems
		{
			get
			{
				return m_SubItems;
			}
			set
			{
				m_SubItems = value;
			}
		}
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
		public Guid Guid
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
		public DataPointTreeItem()
		{
			m_Name = "";
			m_Guid = Guid.Empty;
			m_SubItems = new List<DataPointTreeItem>();
		}
		/// <summary>
		/// Chains to the parameterless constructor so that SubItems starts as an empty list rather
		/// than null.
		/// </summary>
		public DataPointTreeItem(string name, Guid guid)
			: this()
		{
			m_Name = name;
			m_Guid = guid;
		}

		public string DefaultName => "treeItem";
		/// <summary>
		/// Missing attributes fall back to an empty name and Guid.Empty, the same values the
		/// parameterless constructor sets. The child list is read with null as its fallback.
		/// </summary>
		public void ReadFrom(IReader reader)
		{
			m_Name = reader.ReadValueAsAttribute("http://dev.vendor.example/vision-proxy", "name", "");
			m_Guid = reader.ReadValueAsAttribute("http://dev.vendor.example/vision-proxy", "id", Guid.Empty);
			m_SubItems = (List<DataPointTreeItem>)(object)reader.ReadListOfObjects<DataPointTreeItem>("http://dev.vendor.example/vision-proxy", "items", "treeItem", null);
		}

		public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute("http://dev.vendor.example/vision-proxy", "name", m_Name);
			writer.WriteValueAsAttribute("http://dev.vendor.example/vision-proxy", "id", m_Guid);
			writer.WriteListOfObjects("http://dev.vendor.example/vision-proxy", "items", "treeItem", m_SubItems);
		}
	}
}
