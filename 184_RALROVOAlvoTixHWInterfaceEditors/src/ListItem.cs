/*
 * Pairs a display text with a CommunicationVariable, so a list control that shows items through
 * ToString displays the text while CommVar still gives back the bound variable.
 */
using System.IO.Ports;
using System.Windows.Forms;

using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.AlvoTix.HW.Interface.Editors.Bacnet
{
    public class ListItem
    {
        public CommunicationVariable m_CommVar;
        public CommunicationVariable CommVar
        {
            get { return m_CommVar; }
        }
        public string m_Text = "";
        public ListItem(string text, CommunicationVariable commVar)
        {
            m_Text = text;
            m_CommVar = commVar;
        }
        /// <summary>
        /// Returns the text given to the constructor, so list controls display it in place of the
        /// variable.
        /// </summary>
        public override string ToString()
        {
            return m_Text;
        }
    }
}
