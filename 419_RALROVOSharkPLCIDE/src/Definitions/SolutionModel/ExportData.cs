/*
 * Holds a name-keyed tree in which a device owns groups, a group owns data points, and each level
 * carries an untyped property list. CompleteDevice pairs a name with a document Item.
 */
using System.Collections.Generic;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
	public class GeneratedDatapoint
	{
		public string Name;
		/// <summary>
		/// The lists start empty rather than null, but the fields are public and can be replaced.
		/// Entries are typed object, so readers must cast them.
		/// </summary>
		public List<object> Properties = new List<object>();

		public GeneratedDatapoint(string name)
		{
			Name = name;
		}
	}

	public class GeneratedGroup
	{
		public string Name;
		public List<object> Properties = new List<object>();
		public List<GeneratedDatapoint> DataPoints = new List<GeneratedDatapoint>();

		public GeneratedGroup(string name)
		{
			Name = name;
		}
	}

	public class GeneratedDevice
	{
		public string Name;
		public List<object> Properties = new List<object>();
		public List<GeneratedGroup> Groups = new List<GeneratedGroup>();

		public GeneratedDevice(string name)
		{
			Name = name;
		}
	}

	public class CompleteDevice
	{
		public string Name;
		public Item Device;

		public CompleteDevice(string name, Item device)
		{
			Name = name;
			Device = device;
		}
	}
}
