/*
 * Describes one client configuration kind: its identity, the XML document names and namespace it
 * uses, factories for its common and per-connection settings, and the edit controls for each.
 */
using System.Windows.Forms;

namespace RALROVO.AlvoTix.Client.Configurator
{
    public interface IClientConfigurationProperties
    {
        string ID { get; }
        string Description { get; }

        // XML document properties
        bool AcceptsXmlDocumentName(string documentName);
        string XmlDocumentName { get; }
        string XmlConnectionSpecificNodeName { get; }
        string XmlCommonNodeName { get; }
        string XmlNameSpace { get; }

        IClientCommonConfiguration CreateCommonConfiguration();
        IClientConnectionSpecificConfiguration CreateConnectionSpecificConfiguration();

        Control CommonEditControl { get; }
        Control ConnectionSpecificEditControl { get; }
        string ToString();
        /// <summary>
        /// Upper limit on connections this configuration kind permits.
        /// </summary>
        int MaxAllowedConnections { get; }
    }
}
