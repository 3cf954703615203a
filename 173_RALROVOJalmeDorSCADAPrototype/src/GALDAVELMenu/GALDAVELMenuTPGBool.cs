/*
 * Implements a boolean menu item bound to a TPG variable, whose two display labels can be taken
 * from a companion setup variable. Assigning Variable checks the variable's type and then calls
 * UpdateByVariable. That method uses ParseTPGSetup to derive the setup variable's name, parse its
 * string value and copy the two selector labels into the false and true strings. The pattern,
 * labels and variable then feed the HT100 line, the HT101 size, XML and a preview. ParseTPGSetup
 * is static, and the TPG Int item calls it too.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.ComponentModel;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Application.Shared.Variables;
using RALROVO.JalmeDor.SCADA.Prototype.GALDAVELMenu.PropertyGridImplementation;
using System.Windows.Forms;

namespace RALROVO.JalmeDor.SCADA.Prototype.GALDAVELMenu
{
    public class GALDAVELMenuTPGBool : GALDAVELMenuItemWithVariable, IBECKMenuItemUpdatableByVariableValue
    {
        /// <summary>
        /// A TPG value variable's name ends in .TPG_default. Replacing that suffix with
        /// .inner_string_default gives the setup variable's name, and .by is passed with the value
        /// suffix to GetTPGOutputVariableGuid for the HT100 line.
        /// </summary>
        private const string m_tpg_variable_value = ".TPG_default";
        private const string m_tpg_variable_setup = ".inner_string_default";
        private const string m_tpg_output_variable = ".by";

        /// <summary>
        /// m_text holds the display pattern with # placeholders. The two labels are stored as given
        /// and are converted by ReplaceUnicodeChars only when saved to XML.
        /// </summary>
        private string m_text;
        private string m_false_string;
        private string m_true_string;

        #region properties accessors

        [Description("Character \"#\"(without quotes) indicates where will be the value shown.\n" +
            "Using more than one \"#\" aligns value to the right.\n\nval = #### [] will produce this(check spaces)\nval =   OK []\nval =  err [] \nval = unknown []")]
        public string Text
        {
            get {return m_text;}
            // Both checks only warn with a message box; the value is stored even when it has no #
            // or is longer than the limit for EditedMenuKind.
            set
            {
                if (!value.Contains("#"))
                {
                    MessageBox.Show("You have to insert \"#\" character at position, where you want to display variable string.",
                        MainForm.APPLICATION_NAME, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }

                if( value.Length > GALDAVELMenuItem.GetMaxFormattingStringLength(EditedMenuKind) )
                {
                    MessageBox.Show( string.Format( "Formatting string should not be longer than {0} characters!", GALDAVELMenuItem.GetMaxFormattingStringLength(EditedMenuKind)),
                        MainForm.APPLICATION_NAME, MessageBoxButtons.OK, MessageBoxIcon.Asterisk );
                }

                m_text = value;
            }
        }

        public string TrueString
        {
            get { return m_true_string; }
            set { m_true_string = value; }
        }

        public string FalseString
        {
            get { return m_false_string; }
            set { m_false_string = value; }
        }

        override public string Name
        {
            get
            {
                return "TPG Bool";
            }
        }

        [Description("Expand to change attached value."), Editor(typeof(GALDAVELMenuVariableAccessorUITypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public override GALDAVELMenuVariableAccessor Variable
        {
            get { return m_variable; }
            // Only CHECKBOX_PLUS_SELECTOR or INTEGER variables are accepted; any other type throws
            // before m_variable changes. Once stored, the labels are refreshed from the variable's
            // setup, which can open a message box if the setup variable is not found.
            set 
            {
                if (value.VariableDescriptor.Type != VariableDescriptor.AlvoTixVariableType.CHECKBOX_PLUS_SELECTOR &&
                    value.VariableDescriptor.Type != VariableDescriptor.AlvoTixVariableType.INTEGER)
                    throw new Exception("You must select TPG variable! (its name ends with \".TPG_default\")");

                m_variable = value;

                if (this != null)
                    this.UpdateByVariable();
            }
        }
        #endregion //properties accessors

        /// <summary>
        /// The default pattern is "TPG is #", with labels false.ToString() and true.ToString(),
        /// that is "False" and "True". The full constructor takes the false label before the true
        /// one.
        /// </summary>
        public GALDAVELMenuTPGBool(PersistenceManipulation.MenuKind menuKind)
            : this("TPG is #", new GALDAVELMenuVariableAccessor(), false.ToString(), true.ToString(), menuKind)
        {
        }

        public GALDAVELMenuTPGBool(string text, GALDAVELMenuVariableAccessor variable, string false_string, string true_string, PersistenceManipulation.MenuKind menuKind)
            : base(variable, menuKind)
        {
            m_text = text;
            m_false_string = false_string;
            m_true_string = true_string;
        }

        public override MenuItemType GetItemType()
        {
            return MenuItemType.TpgBool;
        }

        /// <summary>
        /// LoadFromXML uses these to set the labels; like the TrueString and FalseString setters,
        /// they do no checks.
        /// </summary>
        public void SetFalseString(string false_string)
        {
            m_false_string = false_string;
        }

        public void SetTrueString(string true_string)
        {
            m_true_string = true_string;
        }

        /// <summary>
        /// Fields in order: level, subitem count, boolTPG, variable GUID, connection ID, output
        /// GUID from the .by suffix, the converted pattern, then the true label before the false
        /// label. The labels are written here without ReplaceUnicodeChars.
        /// </summary>
        public override string GetHT100MenuDefinitionString(int itemLevel, int subitemsCount)
        {
            string tmpFormatingString = UnicodeConversion.ReplaceUnicodeChars(
                    GALDAVELMenuDigitalIndicator.Generate_C_FormatingString(m_text), PersistenceManipulation.FormatingStringType.C_plus_plus, EditedMenuKind);

            return string.Format("{0},{1},boolTPG,{2},{3},{4},{5},{6},{7}",
                itemLevel, subitemsCount, Variable.VariableDescriptor.GUID, this.GetVariableConnectionID(), GetTPGOutputVariableGuid(m_variable, m_tpg_variable_value, m_tpg_output_variable, true),
                tmpFormatingString, TrueString, FalseString);

        }

        /// <summary>
        /// The result is a fixed 296 plus the pattern and both label lengths, and osHeapSize is 96.
        /// With the defaults this gives 296 + 8 + 4 + 5 = 313.
        /// </summary>
        public override int GetHT101MenuDefinitionItemSize(ref int osHeapSize)
        {
            int retVal = 0;
            osHeapSize = 96;
            retVal = 296 + m_text.Length + m_true_string.Length + m_false_string.Length;
            return retVal;
        }

        public override void SaveToXML(System.Xml.XmlWriter writer, PersistenceManipulation.FormatingStringType formating_type)
        {
            writer.WriteAttributeString("mType",
                "http://xml.menu-editor.example/hmi", "boolTPG");

            SaveVariableToXML(writer, formating_type);
            // SaveFormatingString writes the pattern under the element name text, which
            // LoadFromXML reads back from its source attribute or its inner text.
            GALDAVELMenuDigitalIndicator.SaveFormatingString(writer, formating_type, m_text, "text", EditedMenuKind);

            writer.WriteElementString("falseText", UnicodeConversion.ReplaceUnicodeChars(m_false_string, formating_type, EditedMenuKind));
            writer.WriteElementString("trueText", UnicodeConversion.ReplaceUnicodeChars(m_true_string, formating_type, EditedMenuKind));
        }


        /// <summary>
        /// Starts from the defaults, so missing elements keep them. Labels read here are set after
        /// LoadVariableFromXML, so they replace any labels set while the variable was loading.
        /// </summary>
        public static GALDAVELMenuItem LoadFromXML(XmlNode xmlnode, RALROVO.JalmeDor.SCADA.Application.Shared.Variables.VariablesConnectionsContainer connectionsContainer, PersistenceManipulation.MenuKind menuKind, VariableSelectorDialog variableSelectorDialog)
        {
            GALDAVELMenuTPGBool tmp_menu = new GALDAVELMenuTPGBool(menuKind);

            LoadVariableFromXML(xmlnode, tmp_menu, connectionsContainer, variableSelectorDialog);

            foreach (XmlNode node in xmlnode.ChildNodes)
            {
                switch (node.LocalName)
                {
                    case "text":
                        // Without a source attribute the indexer returns null and .Value throws,
                        // so the catch falls back to InnerText. The field is set directly, which
                        // skips the Text setter's message boxes.
                        try
                        {
                            tmp_menu.m_text = node.Attributes["source"].Value;
                        }
                        catch
                        {
                            tmp_menu.m_text = node.InnerText;
                        }
                        break;
                    case "falseText":
                        tmp_menu.SetFalseString(node.InnerText);                       
                        break;
                    case "trueText":
                        tmp_menu.SetTrueString(node.InnerText);
                        break;
                    default:
                        break;
                }
            }


            return tmp_menu;
        }

        public override GALDAVELMenuItem Clone()
        {
            // The Variable getter returns m_variable, so the clone shares the original's accessor.
            return new GALDAVELMenuTPGBool(m_text, Variable, m_false_string, m_true_string, EditedMenuKind);
        }

        override public string ToString()
        {
            return m_text + GetVariableFormatedForStringOutput();
        }

        /// <summary>
        /// State 0 maps to the false label and state 1 to the true label. The pattern and these
        /// masks are passed to GALDAVELMenuDigitalIndicator.GeneratePreview.
        /// </summary>
        public override string GeneratePreview()
        {
            List<StateMask> stateMasks = new List<StateMask>();

            stateMasks.Add(new StateMask(0, m_false_string));
            stateMasks.Add(new StateMask(1, m_true_string));

            return GALDAVELMenuDigitalIndicator.GeneratePreview(m_text, stateMasks);
        }


        /// <summary>
        /// Returns null unless every step succeeds: the descriptor's name ends in .TPG_default, the
        /// connections container is present, and a setup variable with the derived name exists on
        /// the same connection with a string value. Only that last failure shows a message box
        /// naming the variable. For example, Line1.Pump.TPG_default leads to a lookup of
        /// Line1.Pump.inner_string_default.
        /// </summary>
        public static TPGSetupToXMLStringConversions.TPGSetup ParseTPGSetup(RALROVO.JalmeDor.SCADA.Prototype.GALDAVELMenu.PropertyGridImplementation.GALDAVELMenuVariableAccessor variable)
        {
            if (variable != null && variable.VariableDescriptor != null)
            {
                string variableName = variable.VariableDescriptor.Name;
                if (variableName.EndsWith(m_tpg_variable_value))
                {
                    string potentialSetupVariableName = variableName.Replace(m_tpg_variable_value, m_tpg_variable_setup);
                    if (variable.VariablesConnections != null)
                    {
                        VariableDescriptor setupVariable = variable.VariablesConnections.FindVariable(variable.VariableDescriptor.ConnectionString, potentialSetupVariableName);
                        if (setupVariable != null && setupVariable.Value is string)
                        {
                            TPGSetupToXMLStringConversions.TPGSetup retVal =
                                RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.TPGSetupToXMLStringConversions.LoadTPGSetupItems(setupVariable.Value as string);

                            return retVal;
                        }
                        else
                        {
                            MessageBox.Show(string.Format("Variable {0} not found. This variable contains TPG setup information.\n\nTry to retrieve all variables (not just OPC variables) to solve this problem.", potentialSetupVariableName));
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Labels change only for a CheckBox setup with exactly two selector items that both cast
        /// to SelectorItem; otherwise the current labels stay.
        /// </summary>
        public void UpdateByVariable()
        {
            TPGSetupToXMLStringConversions.TPGSetup setup = ParseTPGSetup(m_variable);

            // if there is no setup => return;            
            if (setup == null)
                return;


            if (setup.Type == TPGSetupToXMLStringConversions.TPGSetup.TPGType.CheckBox &&
                setup.SelectorItems != null &&
                setup.SelectorItems.Count == 2)
            {
                TPGSetupToXMLStringConversions.TPGSetup.SelectorItem itemFalse = null;
                TPGSetupToXMLStringConversions.TPGSetup.SelectorItem itemTrue = null;

                if ((itemFalse = setup.SelectorItems[0] as TPGSetupToXMLStringConversions.TPGSetup.SelectorItem) != null)
                {
                    if ((itemTrue = setup.SelectorItems[1] as TPGSetupToXMLStringConversions.TPGSetup.SelectorItem) != null)
                    {
                        // If the first item's value is the boolean false, the first label becomes
                        // the false text and the second the true text. In every other case,
                        // including a non-bool value, the two are swapped. For example, items
                        // (true, "On") and (false, "Off") give false "Off" and true "On".
                        if (itemFalse.Value is bool)
                        {
                            if (((bool)itemFalse.Value) == false)
                            {
                                m_false_string = itemFalse.Label;
                                m_true_string = itemTrue.Label;
                                return;
                            }
                        }
                        m_false_string = itemTrue.Label;
                        m_true_string = itemFalse.Label;
                    }
                }
            }
        }
    }
}
