/*
 * Holds the list of stations to start and converts it to and from the persistence reader and
 * writer. StartupSettings stores its list as child objects named "stationsToRun", and each
 * StartupStation in that list stores its name and domain name as attributes, so reading the
 * settings reads each station in turn.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Vision.Proxy.Shared.VisionDataModel.VisionSettings
{
    [SerializationGuid("3C3A5F94-EB1F-4A21-8A55-29C85338DB6B")]
    public class StartupSettings : IRalrovoSerializable
    {
        private List<StartupStation> m_StationsToRun;

        public List<StartupStation> StationsToRun
        {
            get { return m_StationsToRun; }
            set { m_StationsToRun = value; }
        }

        public string DefaultName => "startupSettings";

        public void ReadFrom(IReader reader)
        {
            // Each read builds a new list, so entries from an earlier read never mix with the new
            // ones, and a list handed out earlier by the getter is left untouched.
            m_StationsToRun = new List<StartupStation>();
            m_StationsToRun.AddRange
            (
                reader.ReadListOfObjects<StartupStation>("http://dev.jalmedor.eu/vision-proxy", "stationsToRun")
            );
        }

        /// <summary>
        /// The type id is looked up from the runtime type via GetType(), not from a fixed type.
        /// </summary>
        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

        public void WriteTo(IWriter writer)
        {
            writer.WriteListOfObjects("http://dev.jalmedor.eu/vision-proxy", "stationsToRun", m_StationsToRun);
        }
    }

    [SerializationGuid("A93461DE-9A46-4868-8F4E-B476DC8DC17E")]
    public class StartupStation : IRalrovoSerializable
    {
        private string m_Name;
        private string m_DomainName;

        /// <summary>
        /// Name and DomainName have no setters, so only ReadFrom assigns them, and a missing
        /// attribute gives an empty string.
        /// </summary>
        public string Name => m_Name;

        public string DomainName => m_DomainName;

        public string DefaultName => "stationToRun";

        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

        public void ReadFrom(IReader reader)
        {
            m_Name = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/vision-proxy", "name", "");
            m_DomainName = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/vision-proxy", "domainName", "");
        }

        public void WriteTo(IWriter writer)
        {
            // The attribute names and empty-string defaults match ReadFrom, so a station is
            // written in the same form it is read.
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/vision-proxy", "name", m_Name, "");
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/vision-proxy", "domainName", m_DomainName, "");
        }
    }
}
