/*
 * Holds one immutable runtime reading: the source PLC item, the variable, its value, and a
 * timestamp. Named read-only properties map onto the base Tuple's Item1 to Item4, and the tuple's
 * component-wise equality carries over unchanged.
 */
using System;
using RALROVO.Drivers.SscpParser;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.Misc;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Definitions.SourceModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.ImageParser;

namespace RALROVO.SharkPLC.IDE.Definitions.CommunicationModel
{
	public class RuntimeStateFragment : Tuple<Item, VariableModel, Value, DateTime>
	{
		public RuntimeStateFragment(Item sourceplc, VariableModel var, Value val, DateTime timestamp)
			: base(sourceplc, var, val, timestamp)
		{
		}

		public Item SourcePlc
		{
			get { return Item1; }
		}

		public VariableModel Variable
		{
			get { return Item2; }
		}

		public Value Value
		{
			get { return Item3; }
		}

		public DateTime Timestamp
		{
			get { return Item4; }
		}
	}
}
