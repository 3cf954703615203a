/*
 * Holds the texts for an alarm-status menu item bound to a variable, and turns them into the
 * outputs the editor needs: a comma-separated HT100 definition line, an HT101 size figure, XML and
 * a text preview. LoadFromXML builds an item with the default texts and then overwrites each text
 * found among the node's children. It matches the five text elements that SaveToXML writes, plus a
 * formatString element. Clone builds a new item from the same texts and the same variable
 * accessor. GeneratePreview right-aligns the acknowledge-action text so it ends at column 16.
 */
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Application.Shared.Variables;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing.Design;
using RALROVO.JalmeDor.SCADA.Prototype.GALDAVELMenu.PropertyGridImplementation;

namespace RALROVO.JalmeDor.SCADA.Prototype.GALDAVELMenu
{
    public class GALDAVELMenuAlarmStaus : GALDAVELMenuItemWithVariable
    {
        /// <summary>
        /// The formatting string goes through Generate_C_FormatingString and ReplaceUnicodeChars
        /// for the HT100 line, but ToString and GeneratePreview use it unconverted.
        /// </summary>
        private string m_formating_string;
        /// <summary>
        /// The three state texts are saved to and loaded from XML and hidden from the property grid
        /// by Browsable(false). Only the active-alarm text adds to the HT101 size, and none of the
        /// three appears in the HT100 line.
        /// </summary>
        private string m_activeAlarm;
        private string m_alarmAcknowledged;
        private string m_alarmMemory;

        /// <summary>
        /// The two action texts are shown in the property grid, written into the HT100 line and
        /// counted in the HT101 size.
        /// </summary>
        private string m_alarmAcknowledgeAction;
        private string m_alarmMemoryResetAction;

        #region properties accessors

        [Description("Text denoting the active alarm"), Browsable(false)]
        public string ActiveAlarm
        {
            get {return m_activeAlarm;}
            set {m_activeAlarm = value;}
        }

        [Description("Text denoting the acknowledged alarm"), Browsable(false)]
        public string AlarmAcknowledged
        {
            get { return m_alarmAcknowledged; }
            set { m_alarmAcknowledged = value; }
        }

        [Description("Text denoting the alarm memory"), Browsable(false)]
        public string AlarmMemory
        {
            get { return m_alarmMemory; }
            set { m_alarmMemory = value; }
        }
     
        [Description("Text denoting the action “acknowledge alarm”")]
        public string AlarmAcknowledgeAction
        {
            get { return m_alarmAcknowledgeAction; }
            set { m_alarmAcknowledgeAction = value; }
        }

        [Description("Text denoting the action “reset alarm memory”")]
        public string AlarmMemoryResetAction
        {
            get { return m_alarmMemoryResetAction; }
            set { m_alarmMemoryResetAction = value; }
        }


        override public string Name
        {
            get
            {
                return "Alarm Status";
            }
        }


        /// <summary>
        /// The property grid edits this value through FormatingStringDescriptorUITypeEditor; the
        /// setter stores it without length or placeholder checks.
        /// </summary>
        [Editor(typeof(FormatingStringDescriptorUITypeEditor), typeof(UITypeEditor))]
        public string FormatingString
        {
            get { return m_formating_string; }
            set { m_formating_string = value; }
        }

        #endregion //properties accessors

        /// <summary>
        /// Default item: formatting string "Alarm ", a new empty accessor, state texts ACK, QUIT
        /// and MEM, and action texts ACK and RST, given in the full constructor's parameter order.
        /// </summary>
        public GALDAVELMenuAlarmStaus(PersistenceManipulation.MenuKind menuKind)
            : this("Alarm ", new GALDAVELMenuVariableAccessor(), "ACK", "QUIT", "MEM", "ACK", "RST", menuKind)
        {
        }

        /// <summary>
        /// In this parameter list the acknowledge action comes fifth, after the three state texts,
        /// which is not the order of the assignments below; Clone passes its arguments in this same
        /// order.
        /// </summary>
        public GALDAVELMenuAlarmStaus(string formating_string, GALDAVELMenuVariableAccessor variable,
            string activeAlarm, string alarmAcknowledged, string alarmMemory, 
            string alarmAcknowledgeAction, string alarmMemoryResetAction, PersistenceManipulation.MenuKind menuKind)
            : base(variable, menuKind)
        {
            m_formating_string = formating_string;
            m_activeAlarm = activeAlarm;
            m_alarmAcknowledgeAction = alarmAcknowledgeAction;
            m_alarmAcknowledged = alarmAcknowledged;
            m_alarmMemory = alarmMemory;
            m_alarmMemoryResetAction = alarmMemoryResetAction;
        }

        public override MenuItemType GetItemType()
        {
            return MenuItemType.AlarmStatus;
        }

        /// <summary>
        /// Fields in order: level, subitem count, the literal alarmStatus, variable GUID,
        /// connection ID, acknowledge action, reset action, and the converted formatting string
        /// last. With defaults at level 2 and no subitems the line reads
        /// 2,0,alarmStatus,&lt;guid&gt;,&lt;id&gt;,ACK,RST,&lt;converted "Alarm "&gt;.
        /// </summary>
        public override string GetHT100MenuDefinitionString(int itemLevel, int subitemsCount)
        {
            string tmpFormatingString = UnicodeConversion.ReplaceUnicodeChars(
                    GALDAVELMenuDigitalIndicator.Generate_C_FormatingString(m_formating_string), PersistenceManipulation.FormatingStringType.C_plus_plus, EditedMenuKind);

            return string.Format("{0},{1},alarmStatus,{2},{3},{4},{5},{6}",
                itemLevel, subitemsCount, Variable.VariableDescriptor.GUID, this.GetVariableConnectionID(), 
                AlarmAcknowledgeAction, AlarmMemoryResetAction,            
                tmpFormatingString );

        }

        /// <summary>
        /// The result is a fixed 136 plus the lengths of the active-alarm, acknowledge-action and
        /// reset-action texts, and osHeapSize is zeroed. With the defaults this gives 136 + 3 + 3 +
        /// 3 = 145.
        /// </summary>
        public override int GetHT101MenuDefinitionItemSize(ref int osHeapSize)
        {
            int retVal = 0;
            osHeapSize = 0;
            retVal = 136 + m_activeAlarm.Length + m_alarmAcknowledgeAction.Length + m_alarmMemoryResetAction.Length;
            return retVal;
        }

        /// <summary>
        /// Writes the type attribute in the menu-editor namespace, then the variable, the
        /// formatting string and the five texts as child elements that LoadFromXML reads back by
        /// local name.
        /// </summary>
        public override void SaveToXML(System.Xml.XmlWriter writer, PersistenceManipulation.FormatingStringType formating_type)
        {
            writer.WriteAttributeString("mType",
                "http://xml.menu-editor.example/hmi", "alarmStatus");

            SaveVariableToXML(writer, formating_type);
            GALDAVELMenuDigitalIndicator.SaveFormatingString(writer, formating_type, m_formating_string, EditedMenuKind);
            writer.WriteElementString("activeAlarmText", m_activeAlarm);
            writer.WriteElementString("alarmAcknowledgedText", m_alarmAcknowledged);
            writer.WriteElementString("alarmMemoryText", m_alarmMemory);
            writer.WriteElementString("actionAlarmAcknowledge", m_alarmAcknowledgeAction);
            writer.WriteElementString("actionAlarmMemoryReset", m_alarmMemoryResetAction);              
        }

        /// <summary>
        /// Starts from the default texts, so any element missing from the node keeps its default,
        /// and unknown elements are ignored. Values are stored through the plain setters with no
        /// conversion.
        /// </summary>
        public static GALDAVELMenuItem LoadFromXML(XmlNode xmlnode, RALROVO.JalmeDor.SCADA.Application.Shared.Variables.VariablesConnectionsContainer connectionsContainer, PersistenceManipulation.MenuKind menuKind, VariableSelectorDialog variableSelectorDialog)
        {
            GALDAVELMenuAlarmStaus tmp_menu = new GALDAVELMenuAlarmStaus(menuKind);

            LoadVariableFromXML(xmlnode, tmp_menu, connectionsContainer, variableSelectorDialog);

            foreach (XmlNode node in xmlnode.ChildNodes)
            {
                switch (node.LocalName)
                {
                    case "formatString":
                        tmp_menu.FormatingString = node.InnerText;
                        break;
                    case "activeAlarmText":
                        tmp_menu.ActiveAlarm = node.InnerText;
                        break;
                    case "alarmAcknowledgedText":
                        tmp_menu.AlarmAcknowledged = node.InnerText;
                        break;
                    case "alarmMemoryText":
                        tmp_menu.AlarmMemory = node.InnerText;
                        break;
                    case "actionAlarmAcknowledge":
                        tmp_menu.AlarmAcknowledgeAction = node.InnerText;
                        break;
                    case "actionAlarmMemoryReset":
                        tmp_menu.AlarmMemoryResetAction = node.InnerText;
                        break;
                    default:
                        break;
                }
            }

            return tmp_menu;
        }

        /// <summary>
        /// Passes m_variable itself, so the clone and the original share one accessor object; only
        /// the item is new.
        /// </summary>
        public override GALDAVELMenuItem Clone()
        {
            return new GALDAVELMenuAlarmStaus(m_formating_string, m_variable, m_activeAlarm, m_alarmAcknowledged, m_alarmMemory, m_alarmAcknowledgeAction, m_alarmMemoryResetAction, EditedMenuKind);
        }



        override public string ToString()
        {
            return m_formating_string + GetVariableFormatedForStringOutput();
        }

        /// <summary>
        /// Pads with spaces so the acknowledge action ends at column 16. For example, "Alarm " (6
        /// characters) with "ACK" (3) gives finalPos 13, seven spaces of padding, and a
        /// 16-character result. A formatting string longer than finalPos is not padded, and the
        /// action is inserted inside it at finalPos.
        /// </summary>
        public override string GeneratePreview()
        {
            string retVal = m_formating_string;
            int defAlignPos = 16;
            int finalPos = defAlignPos - m_alarmAcknowledgeAction.Length;

            retVal = retVal.PadRight(finalPos, ' ');
            retVal = retVal.Insert(finalPos, m_alarmAcknowledgeAction);

            return retVal;
        }
    }
}
