/*
 * Contract for common settings that persist as XML and exchange values with a Windows Forms edit
 * control.
 */
using System.Windows.Forms;
using System.Xml;

namespace RALROVO.AlvoTix.Client.Configurator
{
    public interface IClientCommonConfiguration
    {
        void SaveToXML(XmlWriter writer);
        /// <summary>
        /// Unlike the connection-specific contract, loading also receives a ClientConfiguration.
        /// </summary>
        void LoadFromXML(ClientConfiguration clientConfiguration, XmlNode node);
        void FillValues(Control edit_control);
        void GetValues(Control edit_control);
        bool ValidateValues(Control edit_control, bool show_info);
        bool ValuesChanged(Control edit_control);
    }
}
