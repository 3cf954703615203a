/*
 * Reads hardware properties through WMI for five fixed classes and keeps them in a map from class
 * name to per-instance property lists. Fill queries the classes, and ReadFrom restores the same
 * map from stored XML; one of the two must run before FindAll or WriteTo, since the map is set
 * nowhere else. For saving, the map is turned into a list of HwInfoStorageItem entries, each
 * holding HwInfoObjCollection instances, which in turn hold HwInfoValue name/value pairs. FindAll
 * gathers every value with a given property name across all instances of one class. ValidMac
 * checks a MAC string against a fixed list of rejected addresses.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Text;
using System.Xml;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Core.License.HwInfo
{
	[SerializationGuid("20F9127D-F0A5-49A9-A27F-4F98C3DA870B")]
	public struct HwInfoValue : IRalrovoSerializable
	{
		public string Name;
		public string Value;

		/// <summary>
		/// Turns a WMI property into text. An array becomes one line per element, each ending in a
		/// newline, so {"a","b"} gives "a\nb\n". A null property value keeps Value null.
		/// </summary>
		public HwInfoValue(PropertyData prop)
		{
			Name = prop.Name;
			Value = null;

			if (prop.Value != null)
			{
				if (prop.IsArray)
				{
					var sb = new StringBuilder();

					foreach (var item in (System.Array)prop.Value)
					{
						sb.AppendFormat("{0}\n", item.ToString());
					}

					this.Value = sb.ToString();
				}
				else
				{
					this.Value = prop.Value.ToString();
				}
			}
		}

		public override string ToString()
		{
			return String.Format("{0}: {1}", Name, Value);
		}

#region IRalrovoSerializable Members

		public string DefaultName
		{
			get { return "hwInfoVal"; }
		}

		public Guid TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute(HwInformation.HwInfoNamespace, "name", Name);

			try
			{
				// VerifyXmlChars throws XmlException when the text has characters XML cannot hold.
				// The value element is then left out, and ReadFrom later gets String.Empty for it.
				XmlConvert.VerifyXmlChars(Value);
				writer.WriteValueAsElement(HwInformation.HwInfoNamespace, "value", Value);
			}
			catch (XmlException)
			{
				// Ignore, this last information isn't that important 
				// => simply don't write it out, if there are any problems with it
			}
		}

		public void ReadFrom(IReader reader)
		{
			Name = reader.ReadValueAsAttribute(HwInformation.HwInfoNamespace, "name", String.Empty);
			Value = reader.ReadValueAsElement(HwInformation.HwInfoNamespace, "value", String.Empty);
		}

#endregion
	}

	[SerializationGuid("DBA63FD7-359A-4CA4-8CB3-810493A132BA")]
	public struct HwInfoObjCollection : IRalrovoSerializable
	{
		public string Name;
		public List<HwInfoValue> Values;

		public HwInfoObjCollection(string name)
		{
			this.Name = name;
			this.Values = new List<HwInfoValue>();
		}

		/// <summary>
		/// Appends matches to the caller's list instead of returning a new one, so one list can
		/// gather values from many instances. With ignore-case on, "MACAddress" matches
		/// "macaddress".
		/// </summary>
		internal void FindAll(List<HwInfoValue> result, string hwItemIdentification, bool ignoreCaseForHwItemIdentification)
		{
			foreach (var infoVal in Values)
			{
				if (ignoreCaseForHwItemIdentification)
				{
					if (String.Equals(infoVal.Name, hwItemIdentification, StringComparison.InvariantCultureIgnoreCase))
					{
						result.Add(infoVal);
					}
				}
				else
				{
					if (infoVal.Name == hwItemIdentification)
					{
						result.Add(infoVal);
					}
				}
			}
		}

		public override string ToString()
		{
			return Name;
		}

#region IRalrovoSerializable Members

		public string DefaultName
		{
			get { return "hwInfoObjCollection"; }
		}

		public Guid TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute(HwInformation.HwInfoNamespace, "name", Name);
			writer.WriteListOfObjects(HwInformation.HwInfoNamespace, "vals", Values);
		}

		public void ReadFrom(IReader reader)
		{
			Name = reader.ReadValueAsAttribute(HwInformation.HwInfoNamespace, "name", String.Empty);
			Values = new List<HwInfoValue>(reader.ReadListOfObjects<HwInfoValue>(HwInformation.HwInfoNamespace, "vals"));
		}

#endregion
	}

	[SerializationGuid("9DCFF472-5057-4086-AAC6-D07D9A939EFE")]
	public struct HwInfoStorageItem : IRalrovoSerializable
	{
		public string CategoryName;
		public List<HwInfoObjCollection> HwObjectInfos;

		/// <summary>
		/// Keeps the given list reference rather than copying it.
		/// </summary>
		public HwInfoStorageItem(string categoryName, List<HwInfoObjCollection> hwObjectInfos)
		{
			this.CategoryName = categoryName;
			this.HwObjectInfos = hwObjectInfos;
		}

#region IRalrovoSerializable Members

		public string DefaultName
		{
			get { return "hwInfoStorageItem"; }
		}

		public Guid TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute(HwInformation.HwInfoNamespace, "catName", CategoryName);
			writer.WriteListOfObjects(HwInformation.HwInfoNamespace, "hwInfos", HwObjectInfos);
		}

		public void ReadFrom(IReader reader)
		{
			CategoryName = reader.ReadValueAsAttribute(HwInformation.HwInfoNamespace, "catName", String.Empty);
			HwObjectInfos = new List<HwInfoObjCollection>(reader.ReadListOfObjects<HwInfoObjCollection>(HwInformation.HwInfoNamespace, "hwInfos"));
		}

#endregion
	}

	[SerializationGuid("CA408D92-7C30-4B93-B6AA-D2B4F98409DB")]
	public class HwInformation : IRalrovoSerializable
	{
		internal const String HwInfoNamespace = "http://dev.vendor.example/hwinfo";

		/// <summary>
		/// Entries are upper-case and colon-separated, and ValidMac upper-cases its input before
		/// the lookup. So "ff:ff:ff:ff:ff:ff" is rejected, but a dash-separated form is not in the
		/// list.
		/// </summary>
		public static readonly List<string> m_InvalidMacs = new List<string> {
	"50:50:54:50:30:30", "33:50:6F:45:30:30", "02:00:54:55:4E:01", "20:41:53:59:4E:FF", "02:00:4C:4F:4F:50", "FF:FF:FF:FF:FF:FF", "00:00:00:00:00:00"};

		public const string Win32_NetworkAdapterConfiguration = "Win32_NetworkAdapterConfiguration";
		public const string Win32_Processor = "Win32_Processor";
		public const string Win32_DiskDrive = "Win32_DiskDrive";
		public const string Win32_BaseBoard = "Win32_BaseBoard";
		public const string Win32_MotherboardDevice = "Win32_MotherboardDevice";

		private Dictionary<string, List<HwInfoObjCollection>> m_Values;

		public HwInformation()
		{
		}

		public void Fill()
		{
			// A new map each time, so calling Fill again drops everything gathered before.
			m_Values = new Dictionary<string, List<HwInfoObjCollection>>();
			Fill(Win32_NetworkAdapterConfiguration);
			Fill(Win32_Processor);
			Fill(Win32_DiskDrive);
			Fill(Win32_BaseBoard);
			Fill(Win32_MotherboardDevice);
		}

		private void Fill(String managementClassName)
		{
			var resultList = new List<HwInfoObjCollection>();
			// The list is stored before the query, so a class with no instances still maps to an
			// empty list.
			m_Values[managementClassName] = resultList;

			using (var mc = new ManagementClass(managementClassName))
			{
				using (var instances = mc.GetInstances())
				{
					foreach (var obj in instances)
					{
						var objCol = new HwInfoObjCollection(obj.ToString());
						resultList.Add(objCol);

						// Disposes each WMI object once its properties have been copied into plain
						// strings.
						using (var obj_ = obj)
						{
							foreach (PropertyData prop in obj_.Properties)
							{
								// Properties with a null name or value are skipped, so stored
								// HwInfoValue entries always have a non-null Value.
								if (prop.Name != null && prop.Value != null)
								{
									objCol.Values.Add(new HwInfoValue(prop));
								}
							}
						}
					}
				}
			}

		}

		public IEnumerable<HwInfoValue> FindAll(string category, string hwItemIdentification, bool ignoreCaseForHwItemIdentification)
		{
			List<HwInfoValue> result = new List<HwInfoValue>();

			List<HwInfoObjCollection> values;
			// An unknown category gives an empty result rather than an error.
			if (m_Values.TryGetValue(category, out values))
			{
				foreach (var infoVal in values)
				{
					infoVal.FindAll(result, hwItemIdentification, ignoreCaseForHwItemIdentification);
				}
			}

			return result;
		}

		public static bool ValidMac(string macAddress)
		{
			// The input must not be null. Comparison is exact after upper-casing, with no other
			// normalization.
			return !m_InvalidMacs.Contains(macAddress.ToUpperInvariant());
		}

#region IRalrovoSerializable Members

		public String DefaultName
		{
			get { return "hwInfo"; }
		}

		public Guid TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
		}

		public void WriteTo(IWriter writer)
		{
			// The serializer writes lists, so each map entry becomes one storage item that carries
			// its key as CategoryName.
			List<HwInfoStorageItem> objsToStore = new List<HwInfoStorageItem>(m_Values.Count);

			foreach (var pair in m_Values)
			{
				objsToStore.Add(new HwInfoStorageItem(pair.Key, pair.Value));
			}

			writer.WriteListOfObjects(HwInfoNamespace, "vals", objsToStore);
		}

		public void ReadFrom(IReader reader)
		{
			m_Values = new Dictionary<string, List<HwInfoObjCollection>>();
        
			foreach (var item in reader.ReadListOfObjects<HwInfoStorageItem>(HwInfoNamespace, "vals"))
			{
				// Dictionary.Add throws ArgumentException if the stored data has the same category
				// name twice.
				m_Values.Add(item.CategoryName, item.HwObjectInfos);
			}
		}

#endregion
	}
}
