/*
 * Implements an integer menu item bound to a TPG variable that shows a label for each integer
 * state through a value-to-label dictionary. Assigning Variable checks the variable's type and
 * calls UpdateByVariable, which reads the setup through GALDAVELMenuTPGBool.ParseTPGSetup. If
 * mappings already exist it asks for confirmation, then replaces the dictionary with up to eight
 * integer selector items. The pattern and mapping then feed the HT100 line, the HT101 size, the
 * valueStateMappings XML that LoadFromXML reads back, and a preview built from one state mask per
 * entry.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Application.Shared.Variables;
using System.ComponentModel;
using System.Windows.Forms;
using RALROVO.JalmeDor.SCADA.Prototype.GALDAVELMenu.PropertyGridImplementation;

namespace RALROVO.JalmeDor.SCADA.Prototype.GALDAVELMenu
{
    public class GALDAVELMenuTPGInt : GALDAVELMenuItemWithVariable, IBECKMenuItemUpdatableByVariableValue
    {
        /// <summary>
        /// This suffix and .y are passed to GetTPGOutputVariableGuid to fill the output GUID in the
        /// HT100 line.
        /// </summary>
        private const string m_tpg_variable_value = ".TPG_default";
        private const string m_tpg_output_variable = ".y";

        private string m_text;
        /// <summary>
        /// Maps each variable value to its display label. The constructors never leave it null,
        /// since a null argument is replaced with an empty dictionary.
        /// </summary>
        private Dictionary<int, string> m_states_mapping;

        #region properties accessors
        [Editor(typeof(TPGIntUITypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public Dictionary<int, string> StatesMapping
        {
            get { return m_states_mapping; }
            // Warns when the count exceeds GetMaxStates for EditedMenuKind, and a negative limit
            // skips the check. The caller's dictionary is stored in any case, as the same instance
            // rather than a copy.
            set 
            {
                if (GetMaxStates(EditedMenuKind) > -1 && value.Count > GetMaxStates(EditedMenuKind))
                {
                    MessageBox.Show(string.Format("There should be no more than {0} states defined.", GetMaxStates(EditedMenuKind)),
                        MainForm.APPLICATION_NAME, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }

                m_states_mapping = value;
            }
        }

        [Description("Character \"#\"(without quotes) indicates where will be the value shown.\nUsing more than one \"#\" aligns value to the right.\n\nval = #### [] will produce this(check spaces)\nval =   OK []\nval =  err [] \nval = unknown []")]
        public string Text
        {
            get {return m_text;}
            // Both checks only warn; the pattern is stored even without a # or when it is over the
            // length limit.
            set
            {
                if (!value.Contains("#"))
                {
                    MessageBox.Show("You have to insert \"#\" character at position, where you want to display variable string.",
                        MainForm.APPLICATION_NAME, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }

                if (value.Length > GALDAVELMenuItem.GetMaxFormattingStringLength(EditedMenuKind))
                {
                    MessageBox.Show(string.Format("Formatting string should not be longer than {0} characters!", GALDAVELMenuItem.GetMaxFormattingStringLength(EditedMenuKind)),
                        MainForm.APPLICATION_NAME, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }

                m_text = value;
            }
        }

        override public string Name
        {
            get
            {
                return "TPG Int";
            }
        }

        [Description("Expand to change attached value."), Editor(typeof(GALDAVELMenuVariableAccessorUITypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public override GALDAVELMenuVariableAccessor Variable
        {
            get { return m_variable; }
            // Only CHECKBOX_PLUS_SELECTOR or INTEGER variables are accepted; any other type throws
            // before m_variable changes. A successful assignment then tries to import mappings
            // from the variable's setup.
            set 
            { 
                if (value.VariableDescriptor.Type != VariableDescriptor.AlvoTixVariableType.CHECKBOX_PLUS_SELECTOR &&
                    value.VariableDescriptor.Type != VariableDescriptor.AlvoTixVariableType.INTEGER)
                    throw new Exception("You must select TPG variable! (its name ends with \".TPG_default\")");

                m_variable = value;

                if( this != null )
                    this.UpdateByVariable();
            }
        }

        #endregion //properties accessors
        /// <summary>
        /// Caps the number of entries UpdateByVariable imports from a setup; it is separate from
        /// the GetMaxStates warning in the StatesMapping setter.
        /// </summary>
        private readonly int m_max_states_mapping_count = 8;


        public GALDAVELMenuTPGInt(PersistenceManipulation.MenuKind menuKind)
            : this("TPG is #", new GALDAVELMenuVariableAccessor(), new Dictionary<int, string>(), menuKind)
        {
        }

        public GALDAVELMenuTPGInt(string text, GALDAVELMenuVariableAccessor variable, Dictionary<int, string> states_mapping, PersistenceManipulation.MenuKind menuKind)
            : base(variable, menuKind)
        {
            m_text = text;

            if (states_mapping != null)
                m_states_mapping = states_mapping;
            else
                m_states_mapping = new Dictionary<int, string>();
        }

        public override MenuItemType GetItemType()
        {
            return MenuItemType.TpgInt;
        }

        /// <summary>
        /// Fields in order: level, subitem count, intTPG, variable GUID, connection ID, output
        /// GUID, converted pattern, and the mapping as formatted by GetStatesMappingString for
        /// EditedMenuKind.
        /// </summary>
        public override string GetHT100MenuDefinitionString(int itemLevel, int subitemsCount)
        {
            string tmpFormatingString = UnicodeConversion.ReplaceUnicodeChars(
                    GALDAVELMenuDigitalIndicator.Generate_C_FormatingString(m_text), PersistenceManipulation.FormatingStringType.C_plus_plus, EditedMenuKind);

            return string.Format("{0},{1},intTPG,{2},{3},{4},{5},{6}", 
                itemLevel, subitemsCount, Variable.VariableDescriptor.GUID
                , this.GetVariableConnectionID(), GetTPGOutputVariableGuid(m_variable, m_tpg_variable_value, m_tpg_output_variable, true), tmpFormatingString, GetStatesMappingString(StatesMapping, EditedMenuKind));

        }

        /// <summary>
        /// The result is a fixed 296 plus the pattern length plus every label length (keys are not
        /// counted), and osHeapSize is 96. For example, "TPG is #" with {0:"OFF", 1:"ON"} gives 296
        /// + 8 + 3 + 2 = 309.
        /// </summary>
        public override int GetHT101MenuDefinitionItemSize(ref int osHeapSize)
        {
            int retVal = 0;
            osHeapSize = 96;

            retVal = 296 + m_text.Length;
            foreach (KeyValuePair<int, string> pair in m_states_mapping)
            {
                retVal += pair.Value.Length;
            }
            return retVal;
        }

        public override void SaveToXML(System.Xml.XmlWriter writer, PersistenceManipulation.FormatingStringType formating_type)
        {
            writer.WriteAttributeString("mType",
                "http://xml.menu-editor.example/hmi", "intTPG");

            SaveVariableToXML(writer, formating_type);
            GALDAVELMenuDigitalIndicator.SaveFormatingString(writer, formating_type, m_text, "text", EditedMenuKind);

            // Each entry becomes a mapping element with value and text attributes. XmlConvert
            // writes the key culture-invariantly, and labels pass through ReplaceUnicodeChars for
            // the target format.
            writer.WriteStartElement("valueStateMappings");
            foreach (KeyValuePair<int, string> pair in m_states_mapping)
            {
                writer.WriteStartElement("mapping");
                writer.WriteAttributeString("value", XmlConvert.ToString(pair.Key));
                writer.WriteAttributeString("text", UnicodeConversion.ReplaceUnicodeChars(pair.Value, formating_type, EditedMenuKind));
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        public static GALDAVELMenuItem LoadFromXML(XmlNode xmlnode, RALROVO.JalmeDor.SCADA.Application.Shared.Variables.VariablesConnectionsContainer connectionsContainer, PersistenceManipulation.MenuKind menuKind, VariableSelectorDialog variableSelectorDialog)
        {
            GALDAVELMenuTPGInt tmp_menu = new GALDAVELMenuTPGInt(menuKind);

            LoadVariableFromXML(xmlnode, tmp_menu, connectionsContainer, variableSelectorDialog);
            

            foreach (XmlNode node in xmlnode.ChildNodes)
            {
                switch (node.LocalName)
                {
                    case "text":
                        // The text element is read from its source attribute when present;
                        // otherwise the failed lookup throws and the catch uses InnerText. The
                        // field is set directly, which skips the Text setter's warnings.
                        try
                        {
                            tmp_menu.m_text = node.Attributes["source"].Value;
                        }
                        catch
                        {
                            tmp_menu.m_text = node.InnerText;
                        }
                        break;
                    case "valueStateMappings":
                        // A null list leaves the mapping as it was; otherwise the list replaces
                        // it. Entries are added through the getter, so the StatesMapping warning
                        // is not shown, and a repeated value makes Dictionary.Add throw.
                        List<StateMask> statemasks = GALDAVELMenuDigitalIndicator.LoadStateMaskList(node);
                        if (statemasks != null)
                        {
                            tmp_menu.StatesMapping.Clear();

                            foreach (StateMask statemask in statemasks)
                            {
                                tmp_menu.StatesMapping.Add(statemask.Value, statemask.Text);    
                            }
                        }
                        break;
                    default:
                        break;
                }
            }


            return tmp_menu;
        }

        public override GALDAVELMenuItem Clone()
        {
            // Copies the dictionary so edits to one item's mapping do not reach the other; the
            // variable accessor is still shared.
            return new GALDAVELMenuTPGInt(m_text, Variable, new Dictionary<int, string>(m_states_mapping), EditedMenuKind);
        }

        override public string ToString()
        {
            return m_text + GetVariableFormatedForStringOutput();
        }

        /// <summary>
        /// Builds one StateMask per dictionary entry, in enumeration order, for
        /// GALDAVELMenuDigitalIndicator.GeneratePreview.
        /// </summary>
        public override string GeneratePreview()
        {
            List<StateMask> stateMasks = new List<StateMask>();

            foreach (KeyValuePair<int, string> pair in m_states_mapping)
            {
                stateMasks.Add(new StateMask(pair.Key, pair.Value));
            }

            return GALDAVELMenuDigitalIndicator.GeneratePreview(m_text, stateMasks);
        }

        /// <summary>
        /// Acts only on an Integer setup. Existing mappings are replaced only after the user
        /// answers Yes; an empty mapping is filled without asking.
        /// </summary>
        public void UpdateByVariable()
        {
            TPGSetupToXMLStringConversions.TPGSetup setup = GALDAVELMenuTPGBool.ParseTPGSetup(m_variable);

            // if there is no setup => return;            
            if (setup == null)
                return;

            if (setup.Type == TPGSetupToXMLStringConversions.TPGSetup.TPGType.Integer)
            {
                if( m_states_mapping.Count > 0 )
                    if (MessageBox.Show(string.Format("You are going to overwrite the current TPG Int mappings by mappings related to a variable {0}.\n\nDo you realy want to overwrite them?", 
                        m_variable.VariableDescriptor.Name), "Overwrite the current mappings?", MessageBoxButtons.YesNo) == DialogResult.No)
                        return;

                m_states_mapping.Clear();
                int index = 0;

                // Only items whose value is an int are imported and counted. Once eight have been
                // added the rest are skipped, and a repeated value throws from Add.
                foreach (TPGSetupToXMLStringConversions.TPGSetup.SelectorItem item in setup.SelectorItems)
                {
                    if (item.Value is int && index < m_max_states_mapping_count)
                    {
                        m_states_mapping.Add((int)item.Value, item.Label);
                        ++index;
                    }
                }    
            }
        }
    }
}
