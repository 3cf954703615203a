/*
 * Connection-specific settings for the web server client, which hold only the connection ID.
 * Serialization and edit-control methods do nothing, validation always passes and no change is
 * ever reported.
 */
using System.Xml;
using System.Windows.Forms;

namespace RALROVO.AlvoTix.Client.Configurator.Clients
{
    //Make this class to be able to store global variables for all connections, and connection specific variables
    public class WebServerConnectionSpecificConfiguration : IClientConnectionSpecificConfiguration
    {
        /// <summary>
        /// Compared against the ID passed to ClientConfiguration's lookup and removal methods to
        /// pick out this entry.
        /// </summary>
        private string m_connection_id;

        public string ConnectionID
        {
            get { return (m_connection_id); }
            set { m_connection_id = value; }
        }

        #region IClientConnectionSpecificConfiguration Members

        public void SaveToXML(XmlWriter writer)
        {
        }

        public void LoadFromXML(XmlNode node)
        {
        }

        public void FillValues(Control edit_control)
        {
        }

        public void GetValues(Control edit_control)
        {
        }

        public bool ValidateValues(Control edit_control, bool show_info)
        {
            return (true);
        }

        public bool ValuesChanged(Control edit_control)
        {
            return (false);
        }

        #endregion
    }
}
