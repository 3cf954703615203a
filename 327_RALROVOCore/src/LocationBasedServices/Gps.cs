/*
 * Latitude/longitude pair that serializes itself through IReader/IWriter as two attributes in the
 * location namespace. Its type is identified by the Guid on its SerializationGuid attribute.
 */
using System;
using System.Globalization;

using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Core.LocationBasedServices
{
	[SerializationGuid("0312AEBC-78E1-46C0-8466-55A0CE069599")]
	public class Gps : IRalrovoSerializable
	{
		/// <summary>
		/// Shared instance with both coordinates at 0.
		/// </summary>
		public static readonly Gps Empty = new Gps();
		
		public Double Latitude;
		public Double Longitude;

		public string DefaultName {
			get { return "gps"; }
		}

		public Guid TypeId {
			get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
		}

		public void ReadFrom(IReader reader)
		{
			// A missing attribute reads as 0.0, the same value that Empty holds.
			Latitude = reader.ReadValueAsAttribute("http://dev.geodata.example/loc", "lat", (Double)0.0);
			Longitude = reader.ReadValueAsAttribute("http://dev.geodata.example/loc", "lon", (Double)0.0);
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute("http://dev.geodata.example/loc", "lat", Latitude);
			writer.WriteValueAsAttribute("http://dev.geodata.example/loc", "lon", Longitude);
		}

		public override string ToString()
		{
			// Invariant culture keeps '.' as the decimal separator, so the output looks like
			// "Lat:48.1 Lon:11.5" under any machine locale.
			return string.Format(CultureInfo.InvariantCulture, "Lat:{0} Lon:{1}", Latitude, Longitude);
		}

		/// <summary>
		/// Copies both coordinates into a new instance, so changes to the copy do not affect the
		/// original.
		/// </summary>
		public Gps Clone()
		{
			return new Gps() {
				Latitude = Latitude,
				Longitude = Longitude
			};
		}
	}
}
