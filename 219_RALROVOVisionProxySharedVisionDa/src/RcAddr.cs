using RALROVO.Core.Persistence.Serialization;
using System;
using System.Globalization;
using System.Linq;

namespace RALROVO.Vision.Proxy.Shared.VisionDataModel
{
	/// <summary>
	/// TypeId is read from this GUID, so changing it changes the serialized type identity.
	/// </summary>
	[SerializationGuid("1FD42F85-F0EF-4267-B2F3-4BDA83DE5708")]
	public struct RcAddr : IRalrovoSerializable
	{
		/// <summary>
		/// The value of the rc address equipment position.
		/// </summary>
		public uint Equip;

		/// <summary>
		/// The value of the rc address group position.
		/// </summary>
		public uint Group;

		/// <summary>
		/// The value of the rc address number position.
		/// </summary>
		public uint Number;

		/// <summary>
		/// The value of the rc address interface position.
		/// </summary>
		public uint Interface;

		/// <summary>
		/// Implements the == (equality) operator.
		/// </summary>
		/// <param name="x">The x.</param>
		/// <param name="y">The y.</param>
		public static bool operator ==(RcAddr x, RcAddr y)
		{
			return (x.Equip == y.Equip)
				&& (x.Group == y.Group)
				&& (x.Number == y.Number)
				&& (x.Interface == y.Interface);
		}

		/// <summary>
		/// Implements the != (inequality) operator.
		/// </summary>
		/// <param name="x">The x.</param>
		/// <param name="y">The y.</param>
		public static bool operator !=(RcAddr x, RcAddr y)
		{
			return !(x == y);
		}

		public override bool Equals(object obj)
		{
			// Null or any other boxed type gives false.
			return (obj is RcAddr) && (((RcAddr)obj) == this);
		}

		public override int GetHashCode()
		{
			// Parts are shifted into overlapping bits, so different addresses can share a hash:
			// Group 1 and Number 16 both give 256. Equality still compares all four parts, so
			// equal addresses always hash alike.
			return (int)((Equip << 16) + (Group << 8) + (Number << 4) + (Interface));
		}

		/// <summary>
		/// Rc address that represents a "null" value.
		/// </summary>
		public static readonly RcAddr Empty = new RcAddr();

		/// <summary>
		/// Returns the name to use by default in the XML serialization of the serialized instance.
		/// </summary>
		/// <value>The name of the default tag.</value>
		public string DefaultName => "rcAddr";

		/// <summary>
		/// Reads the serialized instance from the XML data.
		/// </summary>
		/// <param name="reader">The reader used to deserialize the object.</param>
		public void ReadFrom(IReader reader)
		{
			// A missing attribute reads as 0, so an element with no attributes yields Empty.
			Equip = reader.ReadValueAsAttribute("http://dev.vendor.example/vision-proxy", "eq", 0U);
			Group = reader.ReadValueAsAttribute("http://dev.vendor.example/vision-proxy", "gr", 0U);
			Number = reader.ReadValueAsAttribute("http://dev.vendor.example/vision-proxy", "nm", 0U);
			Interface = reader.ReadValueAsAttribute("http://dev.vendor.example/vision-proxy", "in", 0U);
		}

		/// <summary>
		/// Gets the unique identifier of the serialized type.
		/// </summary>
		public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(typeof(RcAddr));

		/// <summary>
		/// Writes the serialized instance to the XML stream.
		/// </summary>
		/// <param name="writer">The writer used to serialize the object.</param>
		public void WriteTo(IWriter writer)
		{
			// Namespace and attribute names must stay identical to ReadFrom, or written addresses
			// will read back as zeros.
			writer.WriteValueAsAttribute("http://dev.vendor.example/vision-proxy", "eq", Equip);
			writer.WriteValueAsAttribute("http://dev.vendor.example/vision-proxy", "gr", Group);
			writer.WriteValueAsAttribute("http://dev.vendor.example/vision-proxy", "nm", Number);
			writer.WriteValueAsAttribute("http://dev.vendor.example/vision-proxy", "in", Interface);
		}

		public override string ToString()
		{
			// Invariant culture keeps the text the same on every locale, e.g. "1,2,3,4".
			return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", Equip, Group, Number, Interface);
		}
	}
}
