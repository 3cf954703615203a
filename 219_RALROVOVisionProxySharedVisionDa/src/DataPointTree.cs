/*
 * Holds a tree of named items, each carrying a Guid, and translates between name paths and those
 * Guids. GetDataPointGuid walks a path downward by name. GetDataPointPath searches the whole tree
 * for a Guid and builds its path. GetDataPointWithAlarmGuidInItems descends by name and, at the
 * final part, checks the station's data point against an alarm id. The item list is read and
 * written as nested treeItem elements.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Vision.Proxy.Shared.VisionDataModel
{
	[SerializationGuid("1115A6AE-A985-4312-96E0-A638A71A67DC")]
	public class DataPointTree : IRalrovoSerializable
	{
		private List<DataPointTreeItem> m_Items;
		public List<DataPointTreeItem> Items
		{
			get
			{
				return m_Items;
			}
			set
			{
				m_Items = value;
			}
		}
		public DataPointTree()
		{
			m_Items = new List<DataPointTreeItem>();
		}
		/// <summary>
		/// Matches one name per level and then moves into the matched item's SubItems; for
		/// ["A","B"] it finds A at the top, then B among A's children, and returns B's Guid. A miss
		/// or a null sublist throws inside the try and is swallowed, so the loop still visits every
		/// part. An empty path, or a last part with no match, gives Guid.Empty.
		/// </summary>
		public Guid GetDataPointGuid(string[] pathParts)
		{
			List<DataPointTreeItem> list = m_Items;
			DataPointTreeItem dataPointTreeItem = null;
			for (int i = 0; i < pathParts.Length; i++)
			{
				try
				{
					dataPointTreeItem = list.Find((DataPointTreeItem d) => d.Name == pathParts[i]);
					list = dataPointTreeItem.SubItems;
				}
				catch
				{
				}
			}
			if (dataPointTreeItem != null)
			{
				return dataPointTreeItem.Guid;
			}
			return Guid.Empty;
		}
		/// <summary>
		/// Recursive, with pathPartsIndex as the depth being matched. Only at the last part is the
		/// station's data point compared: its Eq, Gr and Nm are formatted as "[Eq,Gr,Nm]" and
		/// checked against the text before the first ';' in alarmId. So alarmId "[1,2,3];x" matches
		/// a data point with Eq 1, Gr 2 and Nm 3. When one branch fails, the search falls through
		/// to later siblings with the same name.
		/// </summary>
		public Guid GetDataPointWithAlarmGuidInItems(List<DataPointTreeItem> items, string[] pathParts, int pathPartsIndex, string alarmId, Station station)
		{
			if (items != null && pathParts != null && pathPartsIndex < pathParts.Length)
			{
				foreach (DataPointTreeItem item in items)
				{
					string[] names = alarmId.Split(';');
					if (item != null && item.Name == pathParts[pathPartsIndex])
					{
						DataPoint dataPoint = station.GetDataPoint(item.Guid);
						if (pathPartsIndex != pathParts.Length - 1)
						{
							Guid dataPointWithAlarmGuidInItems = GetDataPointWithAlarmGuidInItems(item.SubItems, pathParts, pathPartsIndex + 1, alarmId, station);
							if (dataPointWithAlarmGuidInItems != Guid.Empty)
							{
								return dataPointWithAlarmGuidInItems;
							}
						}
						else if (string.Format("[{0},{1},{2}]", dataPoint.Eq, dataPoint.Gr, dataPoint.Nm) == names[0])
						{
							return item.Guid;
						}
					}
				}
			}
			return Guid.Empty;
		}
		/// <summary>
		/// Returns the path as "/A/B" for an item B under A, or an empty string when the Guid is
		/// not in the tree.
		/// </summary>
		public string GetDataPointPath(Guid dpGuid)
		{
			string currentPath = "";
			if (FindDp(m_Items, dpGuid, ref currentPath))
			{
				return currentPath;
			}
			return "";
		}
		/// <summary>
		/// Checks the direct children of this level first, then recurses into each child. Before
		/// each descent currentPath is reset to this level's prefix plus the child's name, so a
		/// failed branch leaves nothing in the result. An exception from a child, such as a null
		/// SubItems list, skips only that branch.
		/// </summary>
		private bool FindDp(List<DataPointTreeItem> dpItems, Guid dpGuid, ref string currentPath)
		{
			DataPointTreeItem dataPointTreeItem =  dpItems.Find( d => d.Guid == dpGuid);
			if (dataPointTreeItem != null)
			{
				currentPath += string.Format("/{0}", dataPointTreeItem.Name);
				return true;
			}
			string text = currentPath;
			foreach (DataPointTreeItem item in dpItems)
			{
				try
				{
					currentPath = $"{text}/{item.Name}";
					if (FindDp(item.SubItems, dpGuid, ref currentPath))
					{
						return true;
					}
				}
				catch
				{
				}
			}
			return false;
		}

		public string DefaultName => "dataPointTree";
		public void ReadFrom(IReader reader)
		{
			m_Items = (List<DataPointTreeItem>)(object)reader.ReadListOfObjects<DataPointTreeItem>("http://dev.vendor.example/vision-proxy", "items", "treeItem", null);
		}

		public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

		public void WriteTo(IWriter writer)
		{
			writer.WriteListOfObjects("http://dev.vendor.example/vision-proxy", "items", "treeItem", m_Items);
		}
	}
}
