/*
 * Contract for the settings of one connection, identified by a settable ConnectionID, mirroring
 * the common contract's XML persistence and edit-control methods.
 */
using System.Windows.Forms;
using System.Xml;

namespace RALROVO.AlvoTix.Client.Configurator
{
    public interface IClientConnectionSpecificConfiguration
    {
        string ConnectionID { get; set; }
        void SaveToXML(XmlWriter writer);
        void LoadFromXML(XmlNode node);
        void FillValues(Control edit_control);
        void GetValues(Control edit_control);
        bool ValidateValues(Control edit_control, bool show_info);
        bool ValuesChanged(Control edit_control);
    }
}
