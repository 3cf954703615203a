/*
 * Wraps an optional Gps value, serializes it as a nested gps element and owns the XML namespace
 * constant that Gps also uses for its attributes.
 */
using System;

using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Validation;

namespace RALROVO.Core.LocationBasedServices
{
    [SerializationGuid("721F611E-A2CD-47F3-A944-7CC9DFA98F15")]
    public class Location : IRalrovoSerializable
    {
        public const string LocationXmlNamespace = @"http://dev.example/loc";

        public Gps GpsCoordinates;

        #region IRalrovoPersistable Members

        public string DefaultName
        {
            get { return "loc"; }
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }

        public void ReadFrom(IReader reader)
        {
            // The element name and namespace match those in WriteTo, so the pair round-trips.
            this.GpsCoordinates = reader.ReadObject<Gps>(LocationXmlNamespace, "gps");
        }

        public void WriteTo(IWriter writer)
        {
            // A null coordinate is left out of the output rather than written as an empty element.
            if (this.GpsCoordinates != null)
            {
                writer.WriteObject(LocationXmlNamespace, "gps", this.GpsCoordinates);
            }
        }

        #endregion
        
        #region Clone

        /// <summary>
        /// Create a deep clone of the Location
        /// </summary>
        /// <returns></returns>
        public Location Clone()
        {
            Location location = new Location();
			
            // Null coordinates stay null in the copy; otherwise Gps.Clone gives the copy its own
            // instance.
            if (this.GpsCoordinates != null)
            {
				location.GpsCoordinates = this.GpsCoordinates.Clone();
            }
			
            return location;
        }
        #endregion
    }
}
