/*
 * Holds one NVRAM layout entry as a public 32-bit uid and size pair, both zero when built without
 * arguments.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.CompilationModel
{
	using System;
	using System.ComponentModel.Composition;
	using RALROVO.Core.Collections;
	using RALROVO.Core.Utility;

	public class MemoryNvramLayoutItem
	{
		public UInt32 Uid;
		public UInt32 Size;

		public MemoryNvramLayoutItem()
		{
			Uid = 0;
			Size = 0;
		}

		public MemoryNvramLayoutItem(UInt32 uid, UInt32 size)
		{
			Uid = uid;
			Size = size;
		}
	}
}
