using System;
using System.Collections.Generic;
using RALROVO.Core.Persistence.Serialization;


namespace RALROVO.SCADA.Shared.Data
{
	/// <summary>
	/// Property collection for a concrete DataPoint class. The actual use with generics helps native serialization
	/// and others. Not really important :-)
	/// </summary>
	[SerializationGuidAttribute("1C4C1DDC-463F-443D-883A-19489CD2E53A")]
	public class DPValuePropertyCollection : IRalrovoSerializable
	{
		/// <summary>
		/// The collection list.
		/// </summary>
		public List<DPValueProperty> PropertyList;

		/// <summary>
		/// Constructor.
		/// </summary>
		public DPValuePropertyCollection()
		{
			// Starts empty; ReadFrom may later set the list to null.
			PropertyList = new List<DPValueProperty>();
		}


        /// <summary>
		/// Default name of this object.
		/// </summary>

		public string DefaultName => "dpValPropCollection";

        /// <summary>
		/// Unique ID of this type.
		/// </summary>

		public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

		/// <summary>
		/// Reads content of this object from given reader.
		/// </summary>
		/// <param name="reader">The reader to use.</param>
		public void ReadFrom(IReader reader)
		{
			// A single null constructor argument is passed, so the created properties have no
			// parent data point and run their access unlocked.
			IList<IRalrovoSerializable> readNodes = reader.ReadListOfAbstractObjects(
				DataPoint.DataXmlNamespaceString, DataPoint.XmlElementStr_DPPropertiesCollection, DataPoint.XmlElementStr_DPPropertyCollection,
				new object[] { null });

			if (readNodes != null)
			{
				PropertyList = new List<DPValueProperty>();
				foreach (IRalrovoSerializable o in readNodes)
				{
					// The as cast puts null in the list for any node that is not a
					// DPValueProperty.
					PropertyList.Add(o as DPValueProperty);
				}
			}
			else
				PropertyList = null;
		}

		/// <summary>
		/// Writes content of this object to given writer.
		/// </summary>
		/// <param name="writer">The writer to use.</param>
		public void WriteTo(IWriter writer)
		{
			// A null or empty list writes nothing, so after a round trip ReadFrom probably sees no
			// list and PropertyList becomes null.
			if (PropertyList != null && PropertyList.Count > 0)
			{
				writer.WriteListOfAbstractObjects(
					DataPoint.DataXmlNamespaceString, DataPoint.XmlElementStr_DPPropertiesCollection, DataPoint.XmlElementStr_DPPropertyCollection,
					PropertyList);
			}
		}
	}

}
