/*
 * Named group of stations that serializes as a name attribute plus a stations list under the
 * shared namespace. Stations are looked up and replaced by name, so names act as keys within one
 * domain, though nothing here stops duplicates from being added through the Stations list.
 */
namespace RALROVO.Vision.Proxy.Shared.VisionDataModel
{
    using RALROVO.Core.Persistence.Serialization;
    using System;
    using System.Collections.Generic;

    [SerializationGuid("FBF87EBB-0CF4-4517-88FE-3E90920482F3")]
    public class StationsDomain :
        IRalrovoSerializable, IVisionModelVisitorAcceptor
    {
        private string m_Name;
        private List<Station> m_Stations;

        public string Name
        {
            get
            {
                return m_Name;
            }
            set
            {
                m_Name = value;
            }
        }

        public List<Station> Stations
        {
            get
            {
                return m_Stations;
            }
        }

        /// <summary>
        /// Leaves the station list null; ReadFrom must run before GetStation or UpdateStation is
        /// used.
        /// </summary>
        public StationsDomain()
        {
        }

        public StationsDomain(string name)
        {
            m_Name = name;
            m_Stations = new List<Station>();
        }

        /// <summary>
        /// Removes the first station with the same name, if any, and appends the new one at the
        /// end, so with A, B, C stored, an update of A leaves B, C, A. With no match, List.Remove
        /// gets null and removes nothing, which turns the call into a plain add.
        /// </summary>
        public void UpdateStation(Station station)
        {
            Station oldStation = m_Stations.Find(n => n.Name == station.Name);

            if (station != null)
            {
                m_Stations.Remove(oldStation);
                m_Stations.Add(station);
            }
            else
            {
                throw new ArgumentException("Station does not exist.");
            }
        }

        /// <summary>
        /// Ordinal name match; returns the first station found or null.
        /// </summary>
        public Station GetStation(string name)
        {
            return m_Stations.Find(s => s.Name == name);
        }

        #region IRalrovoSerializable Members

        public string DefaultName
        {
            get { return "domain"; }
        }

        public void ReadFrom(IReader reader)
        {
            m_Name = reader.ReadValueAsAttribute(RwGlobal.RwGlobalXmlNamespace, "name", String.Empty);

            m_Stations = new List<Station>();
            m_Stations.AddRange(reader.ReadListOfObjects<Station>(RwGlobal.RwGlobalXmlNamespace, "stations"));
        }

        public Guid TypeId
        {
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(GetType());
            }
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute(RwGlobal.RwGlobalXmlNamespace, "name", m_Name);

            writer.WriteListOfObjects(RwGlobal.RwGlobalXmlNamespace, "stations", m_Stations);
        }

        #endregion

        public void Accept(IVisionModelVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
