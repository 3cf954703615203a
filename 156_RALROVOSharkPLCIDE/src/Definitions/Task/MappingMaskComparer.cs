/*
 * Equates state mappings by their AND and NOP mask pair alone, ignoring text and alarm flag;
 * hashing only the AND mask keeps equal pairs in one bucket.
 */
using System.Collections.Generic;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Task
{
	public class MappingMaskComparer : IEqualityComparer<ScadaStateMapping>
	{
		public static readonly MappingMaskComparer Instance = new MappingMaskComparer();

		public bool Equals(ScadaStateMapping x, ScadaStateMapping y)
		{
			if (x.AndMask != y.AndMask)
			{
				return false;
			}

			return x.NopMask == y.NopMask;
		}

		public int GetHashCode(ScadaStateMapping obj)
		{
			return obj.AndMask.GetHashCode();
		}
	}
}
