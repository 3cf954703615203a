/*
 * Holds one latitude/longitude pair as doubles and persists it through the serialization
 * interfaces as two attributes in the namespace defined on Location.
 */
using System;
using System.Globalization;

using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Validation;

namespace RALROVO.Core.LocationBasedServices
{
	/// <summary>
	/// Location in WGS84 ellipsoid, values are backed by double!
	/// </summary>
    [SerializationGuid("0312AEBC-78E1-46C0-8466-55A0CE069599")]
    public class Gps : IRalrovoSerializable
	{
		public double Latitude;
		public double Longitude;
		
		/// <summary>
		/// Shared instance with both coordinates at 0.0.
		/// </summary>
		public static readonly Gps Empty = new Gps();

        #region IRalrovoPersistable Members

        public string DefaultName
        {
            get { return "gps"; }
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }

        public void ReadFrom(IReader reader)
        {
            // Lat and lon are read independently and must use the same names and namespace as
            // WriteTo for a round trip.
            this.Latitude = reader.ReadValueAsAttribute(Location.LocationXmlNamespace, "lat", 0.0);
            this.Longitude = reader.ReadValueAsAttribute(Location.LocationXmlNamespace, "lon", 0.0);
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute(Location.LocationXmlNamespace, "lat", this.Latitude);
            writer.WriteValueAsAttribute(Location.LocationXmlNamespace, "lon", this.Longitude);
        }

        #endregion

        #region ToString
        public override string ToString()
		{
            // Invariant culture keeps the decimal point regardless of the thread culture, e.g.
            // 50.08 and 14.42 give "Lat:50.08 Lon:14.42".
            return String.Format(CultureInfo.InvariantCulture, "Lat:{0} Lon:{1}", Latitude, Longitude);
		}
		#endregion
		
		#region Clone
		/// <summary>
        /// Create a deep clone of the Gps
		/// </summary>
		/// <returns></returns>
		public Gps Clone()
		{
            // Two doubles are all the state, so copying them yields an independent instance.
            return new Gps { Latitude = this.Latitude, Longitude = this.Longitude };
		}
		#endregion
	}
}
