using System.Collections.Generic;

namespace RALROVO.SharkPLC.IDE.Definitions.FbdModel
{
	/// <summary>
	/// Treats two field definitions as one field of the diagram when their names are equal
	/// (never came; written from its callers, which find the nodes of one field with it
	/// and key the nodes by field). Two nulls are equal, a null and a field are not.
	/// </summary>
	public class FieldComparer : IEqualityComparer<FieldDefinition>
	{
		public static readonly FieldComparer Current = new FieldComparer();

		public bool Equals(FieldDefinition x, FieldDefinition y)
		{
			if (ReferenceEquals(x, y))
				return true;
			if (x == null || y == null)
				return false;
			return Equals(x.NameIdentifier, y.NameIdentifier);
		}

		public int GetHashCode(FieldDefinition obj)
		{
			return obj == null || obj.NameIdentifier == null ? 0 : obj.NameIdentifier.GetHashCode();
		}
	}
}
