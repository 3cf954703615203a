using System.Windows;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Core.Persistence.SerializationHelpers
{
	/// <summary>
	/// A vector that can be saved like the other persistent helpers of this namespace, written
	/// from its callers (the FBD editor's copy keeps the copied elements' top-left corner in the copy
	/// workspace as one, and the paste takes the mouse position relative to it as a Vector).
	/// </summary>
	public sealed class PersistentVector : IRalrovoSerializable
	{
		public double X { get; set; }

		public double Y { get; set; }

		public static explicit operator Vector(PersistentVector v)
		{
			return new Vector(v.X, v.Y);
		}

		#region IRalrovoSerializable Members

		string IRalrovoSerializable.DefaultName
		{
			get { return "vector"; }
		}

		System.Guid IRalrovoSerializable.TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
		}

		void IRalrovoSerializable.ReadFrom(IReader reader)
		{
			X = reader.ReadValueAsAttribute<double>("default", "x", 0.0);
			Y = reader.ReadValueAsAttribute<double>("default", "y", 0.0);
		}

		void IRalrovoSerializable.WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute<double>("default", "x", X);
			writer.WriteValueAsAttribute<double>("default", "y", Y);
		}

		#endregion
	}
}
