/*
 * Wraps optional GPS coordinates as a serializable element, nesting a Gps object under the element
 * name gps in the location namespace.
 */
using System;

using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Core.LocationBasedServices
{
	[SerializationGuid("721F611E-A2CD-47F3-A944-7CC9DFA98F15")]
	public class Location : IRalrovoSerializable
	{
		public const string LocationXmlNamespace = "http://dev.geodata.example/loc";

		public Gps GpsCoordinates;

		public string DefaultName {
			get { return "loc"; }
		}

		public Guid TypeId {
			get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
		}

		public void ReadFrom(IReader reader)
		{
			GpsCoordinates = reader.ReadObject<Gps>(LocationXmlNamespace, "gps");
		}

		public void WriteTo(IWriter writer)
		{
			// A null GpsCoordinates writes nothing, so the written element has no gps child.
			if (GpsCoordinates != null) {
				writer.WriteObject(LocationXmlNamespace, "gps", GpsCoordinates);
			}
		}

		/// <summary>
		/// Deep copy: the Gps is cloned rather than shared, and a null stays null.
		/// </summary>
		public Location Clone()
		{
			var result = new Location();
			if (GpsCoordinates != null) {
				result.GpsCoordinates = GpsCoordinates.Clone();
			}
			return result;
		}
	}
}
