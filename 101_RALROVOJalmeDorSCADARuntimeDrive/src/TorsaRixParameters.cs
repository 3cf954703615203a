/*
 * Holds the history database service's address and login and keeps them in a TorsaRixParameters
 * XML element. SaveToXML writes that element with Url, User and Password children, and LoadFromXML
 * reads them back into a new object.
 */
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Shared.TorsaRix.HistoryReference;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Shared.TorsaRix
{
    /// <summary>
    /// Where the history database service is and who logs in to it: the TorsaRixParameters element
    /// of the MPC driver's parameters (088), read and written as that driver's WeatherParameters are.
    /// </summary>
    public class TorsaRixParameters
    {
        /// <summary>
        /// Defaults to the application setting, which stays in place when the XML has no Url.
        /// </summary>
        public string ServerAddress = Properties.Settings.Default.RALROVO_JalmeDor_SCADA_Runtime_Drivers_Shared_TorsaRix_HistoryReference_HistoryDbAccessService;
        /// <summary>
        /// The name and password start as empty strings, not null.
        /// </summary>
        public Credentials Credentials = new Credentials { Name = "", Password = "" };

        public static TorsaRixParameters LoadFromXML(XmlReader reader)
        {
            TorsaRixParameters parameters = new TorsaRixParameters();
            while (Auxiliary.ReadAndMoveToContent(reader))
            {
                // Empty elements are skipped, so an empty User element keeps the empty default.
                // Children may come in any order, and unknown ones are ignored.
                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    switch (reader.LocalName)
                    {
                        case "Url":
                            parameters.ServerAddress = reader.ReadString();
                            break;
                        case "User":
                            parameters.Credentials.Name = reader.ReadString();
                            break;
                        case "Password":
                            parameters.Credentials.Password = reader.ReadString();
                            break;
                    }
                }
                // Stops at this element's own end tag, the one SaveToXML writes, and leaves the
                // reader on it.
                if (reader.LocalName == "TorsaRixParameters" && reader.NodeType == XmlNodeType.EndElement)
                    break;
            }
            return parameters;
        }

        public void SaveToXML(XmlWriter writer)
        {
            writer.WriteStartElement("TorsaRixParameters");
            writer.WriteElementString("Url", ServerAddress);
            writer.WriteElementString("User", Credentials.Name);
            writer.WriteElementString("Password", Credentials.Password);
            writer.WriteEndElement();
        }
    }
}
