/*
 * Holds a reference to a panel as a display name plus the panel's Guid, taken from a
 * GadgetsContainer or read back from XML. SaveToXML writes a PanelLink element with PanelName and
 * ReferedPanel children, each carrying its value in a Value attribute, and LoadFromXML reads those
 * same child names, so the two must stay in step. ToString returns the name, which is what a
 * ListBox shows when PanelListEditor lists these objects.
 */
using System;
using System.Xml;

namespace RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets.AccessoryClasses
{
    public class PanelLink
    {
        private string m_panelName;
        private Guid m_ID;//id панели которая в ссылке указывается как "этa панель"

        /// <summary>
        /// Имя панели для отображения
        /// </summary>
        public string PanelName
        {
            get
            {
                return m_panelName;
            }
        }

        /// <summary>
        /// Id ссылаемой панели
        /// </summary>
        public Guid ID
        {
            get
            {
                return m_ID;
            }
        }

        /// <summary>
        /// Copies the name and Guid once, so a later rename of the container is not reflected in
        /// this link.
        /// </summary>
        public PanelLink(GadgetsContainer gc)
        {
            m_panelName = gc.PanelName;
            m_ID = gc.Guid;
        }

        /// <summary>
        /// Leaves both fields at their defaults; LoadFromXML and GetDefaultInstance then set the
        /// private fields directly.
        /// </summary>
        public PanelLink()
        {

        }

        #region Serialization-Deserialization
        public static PanelLink LoadFromXML(XmlNode node)
        {
            PanelLink pl = new PanelLink();
            // Unknown child elements are ignored and a missing one leaves its field at its
            // default; a missing Value attribute throws a NullReferenceException, and a malformed
            // Guid string throws a FormatException.
            foreach (XmlNode n in node.ChildNodes)
            {
                switch (n.Name)
                {
                    case "PanelName":
                        pl.m_panelName = n.Attributes["Value"].Value;
                        break;
                    case "ReferedPanel":
                        pl.m_ID = new Guid(n.Attributes["Value"].Value);
                        break;
                    default:
                        break;
                }
            }
            return pl;
        }

        public void SaveToXML(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("PanelLink");

            xmlWriter.WriteStartElement("PanelName");
            xmlWriter.WriteAttributeString("Value", this.PanelName);
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("ReferedPanel");
            xmlWriter.WriteAttributeString("Value", this.ID.ToString());
            xmlWriter.WriteEndElement();

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Placeholder that PanelListEditor puts first in its dropdown, named EmptyPanelLink and
        /// not built from any container.
        /// </summary>
        public static PanelLink GetDefaultInstance()
        {
            PanelLink pl = new PanelLink();
            pl.m_ID = new Guid();
            pl.m_panelName = "EmptyPanelLink";
            return pl;
        }
        #endregion

        public override string ToString()
        {
            return PanelName;
        }

    }
}
