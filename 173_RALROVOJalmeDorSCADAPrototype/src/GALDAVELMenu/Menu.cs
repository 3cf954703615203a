/*
 * Models five kinds of menu entries for a device menu editor: a date/time display, analog and
 * digital indicators, and analog and digital setters. Each entry can render itself in three ways:
 * as a comma-separated HT100 definition line, as an XML fragment through SaveToXML and a static
 * LoadFromXML, and as a preview or ToString text for the editor. The four variable-bound kinds
 * inherit their variable handling from GALDAVELMenuItemWithVariable. The analog kinds hand their
 * formatting strings to FormattingStringConfig. The digital kinds turn each run of '#' characters
 * into a padded slot that shows a state text, looked up in a list of StateMask value/text pairs.
 * Static helpers on the analog and digital indicator classes are reused by the matching setter
 * classes, so the indicator and setter of each kind save and preview their formatting strings the
 * same way.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Drawing.Design;
using System.Xml;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Windows.Forms.Design;
using System.Windows.Forms;

using RALROVO.JalmeDor.SCADA.Application.Shared.PropertyGrid;
using RALROVO.JalmeDor.SCADA.Application.Shared.DataTypes;
using RALROVO.JalmeDor.SCADA.Application.Shared.Variables;
using RALROVO.JalmeDor.SCADA.Prototype.GALDAVELMenu.PropertyGridImplementation;

namespace RALROVO.JalmeDor.SCADA.Prototype.GALDAVELMenu
{
    #region DateTime Menu

    /// <summary>
    /// GALDAVEL DateTime menu representation
    /// </summary>
    public class GALDAVELMenuDateTime : GALDAVELMenuItem
    {
        /// <summary>
        /// Shown by ToString and GeneratePreview but never written by SaveToXML, so the value is
        /// kept only through Clone; an item loaded from XML starts from the current time.
        /// </summary>
        private DateTime m_date_time;
        /// <summary>
        /// The only state this item persists; it is written to the HT100 line and to the "editable"
        /// XML element.
        /// </summary>
        private bool m_editable;

        #region Properties
        public override string Name
        {
            get { return "Date Time"; }
        }

        public DateTime DateTime
        {
            get { return m_date_time; }
            set { m_date_time = value; }
        }
        
        public bool Editable { get { return m_editable; } set { m_editable = value; } }
        #endregion

        #region Constructors
        /// <summary>
        /// Starts with the current local time and not editable; LoadFromXML builds items through
        /// this constructor and then overrides only the editable flag.
        /// </summary>
        public GALDAVELMenuDateTime(PersistenceManipulation.MenuKind menuKind)
            : this(System.DateTime.Now, false, menuKind)
        {
        }
        public GALDAVELMenuDateTime(DateTime date_time, bool editable, PersistenceManipulation.MenuKind menuKind)
            : base(menuKind)
        {
            m_date_time = date_time;
            m_editable = editable;
        }

        #endregion

        public override MenuItemType GetItemType()
        {
            return MenuItemType.DateTime;
        }

        /// <summary>
        /// Uses the same six-field layout as the variable-bound items, but puts Guid.Empty and 0
        /// where they write the variable GUID and connection ID, because this item has no variable;
        /// the last field is the editable flag as rendered by GetBoolString.
        /// </summary>
        public override string GetHT100MenuDefinitionString(int itemLevel, int subitemsCount)
        {
            return string.Format("{0},{1},dateTime,{2},{3},{4}",
                itemLevel,
                subitemsCount,
                Guid.Empty,
                0,
                GALDAVELMenuDateTime.GetBoolString(Editable));
        }

        /// <summary>
        /// The size is a fixed 136 with no string-dependent part, because nothing variable-length
        /// is stored; osHeapSize is always reset to 0.
        /// </summary>
        public override int GetHT101MenuDefinitionItemSize(ref int osHeapSize)
        {
            int members_size = 0;

            osHeapSize = 0;

            members_size = 136;
            return members_size;
        }

        #region Persistence
        /// <summary>
        /// The mType attribute must be written before any child element, so the caller must have
        /// started this item's element and not yet written content into it; XmlWriter rejects
        /// attributes after content.
        /// </summary>
        public override void SaveToXML(XmlWriter writer, PersistenceManipulation.FormatingStringType formating_type)
        {
            writer.WriteAttributeString("mType", "http://schemas.example/xml/hmi", "dateTime");
            writer.WriteElementString("editable", XmlConvert.ToString(m_editable));
        }

        /// <summary>
        /// Child elements other than "editable" are ignored, and a missing "editable" leaves the
        /// false default; a non-boolean text makes XmlConvert.ToBoolean throw FormatException.
        /// </summary>
        public static GALDAVELMenuItem LoadFromXML(XmlNode xmlnode, PersistenceManipulation.MenuKind menuKind)
        {
            GALDAVELMenuDateTime item = new GALDAVELMenuDateTime(menuKind);

            foreach (XmlNode node in xmlnode.ChildNodes)
            {
                switch (node.LocalName)
                {
                    case "editable":
                        item.Editable = XmlConvert.ToBoolean(node.InnerText);
                        break;
                    default:
                        break;
                }
            }
            return item;
        }
        #endregion

        public override GALDAVELMenuItem Clone()
        {
            return new GALDAVELMenuDateTime(this.m_date_time, this.m_editable, this.EditedMenuKind);
        }

        /// <summary>
        /// Formats as a leading space, then two-digit day, month and year separated by dots, then
        /// 24-hour hours and minutes; GeneratePreview returns the same text.
        /// </summary>
        public override string ToString()
        {
            return string.Format(" {0:dd.MM.yy HH:mm}", m_date_time);
        }

        public override string GeneratePreview()
        {
            return string.Format(" {0:dd.MM.yy HH:mm}", m_date_time);
        }
    }

    #endregion

    #region Analog Indicator Menu
    /// <summary>
    /// GALDAVEL Analog indicator menu representation
    /// </summary>
    public class GALDAVELMenuAnalogIndicator : GALDAVELMenuItemWithVariable
    {
        /// <summary>
        /// Kept in the editor's own notation; it is converted to C form through
        /// FormattingStringConfig only when an HT100 line or C++ XML is produced.
        /// </summary>
        private string m_formating_string;

        #region Properties
        public override string Name
        {
            get { return "Analog Indicator"; }
        }

        [Editor(typeof(FormatingStringDescriptorUITypeEditor), typeof(UITypeEditor))]
        [Description("If editing formating string directly make sure that you are using '#' character only for number formating(not as prefuix or sufix of number).")]
        public string FormatingString 
        { 
            get { return m_formating_string; } 
            set { m_formating_string = value; } 
        }
        #endregion

        #region Constructors
        /// <summary>
        /// The default text wraps FormattingStringConfig's default number placeholder between a
        /// label and a unit, and uses a fresh variable accessor with no variable chosen yet.
        /// </summary>
        public GALDAVELMenuAnalogIndicator(PersistenceManipulation.MenuKind menuKind) :
            this("RoomTemp " + FormattingStringConfig.DefaultFormattingString + " °C", new GALDAVELMenuVariableAccessor(), menuKind)
        { }

        public override MenuItemType GetItemType()
        {
            return MenuItemType.AnalogIndicator;
        }

        public GALDAVELMenuAnalogIndicator(string formating_string, GALDAVELMenuVariableAccessor variable, PersistenceManipulation.MenuKind menuKind) :
            base(variable, menuKind)
        {
            m_formating_string = formating_string;
        }
        #endregion

        /// <summary>
        /// The formatting string is converted to its HT100 C form and then passed through
        /// ReplaceUnicodeChars for the current menu kind; it goes last because it may itself
        /// contain commas that a reader would otherwise split.
        /// </summary>
        public override string GetHT100MenuDefinitionString(int itemLevel, int subitemsCount)
        {
            FormattingStringConfig conf = new FormattingStringConfig(this.m_formating_string);
            string end_string = this.m_formating_string;
            if (conf != null)
            {
                end_string = UnicodeConversion.ReplaceUnicodeChars(conf.Resulting_C_FormattingStringForHT100, PersistenceManipulation.FormatingStringType.C_plus_plus, EditedMenuKind);
            }
            return string.Format("{0},{1},analogIndicator,{2},{3},{4},{5}",
                itemLevel,
                subitemsCount,
                this.Variable.VariableDescriptor.GUID,
                this.GetVariableConnectionID(),
                this.GetVariableTypeIDForHT100(),
                end_string
                );
        }

        /// <summary>
        /// The size is 104 plus the length of the editor-side formatting string, not the converted
        /// C string; for example, a 20-character string gives 124, and osHeapSize is reset to 0.
        /// </summary>
        public override int GetHT101MenuDefinitionItemSize(ref int osHeapSize)
        {
            int members_size = 0;

            osHeapSize = 0;

            members_size = 104 + this.m_formating_string.Length;
            return members_size;
        }

        #region Persistence
        /// <summary>
        /// The order is the namespaced mType attribute, then the variable elements from the base
        /// class, then "formatString"; the attribute must come first because XmlWriter only accepts
        /// attributes before content.
        /// </summary>
        public override void SaveToXML(XmlWriter writer, PersistenceManipulation.FormatingStringType formating_type)
        {
            writer.WriteAttributeString("mType", "http://schemas.example/xml/hmi", "analogIndicator");
            this.SaveVariableToXML(writer, formating_type);
            SaveFormatingString(writer, formating_type, m_formating_string, EditedMenuKind);
        }

        public static void SaveFormatingString(XmlWriter writer, PersistenceManipulation.FormatingStringType formating_type, string formating_string, PersistenceManipulation.MenuKind menuKind)
        {
            SaveFormatingString(writer, formating_type, formating_string, "formatString", menuKind);
        }

        /// <summary>
        /// In C++ mode the string is converted by FormattingStringConfig to its C form and then
        /// passed through ReplaceUnicodeChars; in C# mode, or for any other type, the raw editor
        /// string is written unchanged. The shorter overload fixes the element name to
        /// "formatString", which is the name LoadFromXML reads.
        /// </summary>
        public static void SaveFormatingString(XmlWriter writer, PersistenceManipulation.FormatingStringType formating_type, string formating_string, string localName, PersistenceManipulation.MenuKind menuKind)
        {
            switch (formating_type)
            {
                case PersistenceManipulation.FormatingStringType.C_plus_plus:
                    FormattingStringConfig conf = new FormattingStringConfig(formating_string);
                    if (conf != null)
                    {
                        writer.WriteElementString(localName, UnicodeConversion.ReplaceUnicodeChars(conf.Resulting_C_FormattingString, formating_type, menuKind));
                    }
                    break;
                case PersistenceManipulation.FormatingStringType.C_sharp:
                default:
                    writer.WriteElementString(localName, formating_string);
                    break;
            }
        }

        /// <summary>
        /// The variable is loaded first by the base helper; then only "formatString" is read from
        /// the children, and a missing element keeps the default from the one-argument constructor.
        /// </summary>
        public static GALDAVELMenuItem LoadFromXML(XmlNode xmlnode, VariablesConnectionsContainer connectionsContainer, PersistenceManipulation.MenuKind menuKind, VariableSelectorDialog variableSelectorDialog)
        {
            GALDAVELMenuAnalogIndicator item = new GALDAVELMenuAnalogIndicator(menuKind);
            GALDAVELMenuItemWithVariable.LoadVariableFromXML(xmlnode, item, connectionsContainer, variableSelectorDialog);

            foreach (XmlNode node in xmlnode.ChildNodes)
            {
                switch (node.LocalName)
                {
                    case "formatString":
                        item.FormatingString = node.InnerText;
                        break;
                    default:
                        break;
                }
            }
            return item;
        }
        #endregion

        /// <summary>
        /// Passes the same variable accessor object to the new item; strings are immutable, so
        /// sharing the formatting string needs no copy.
        /// </summary>
        public override GALDAVELMenuItem Clone()
        {
            return new GALDAVELMenuAnalogIndicator(this.m_formating_string, this.m_variable, this.EditedMenuKind);
        }

        public override string ToString()
        {
            return m_formating_string + GetVariableFormatedForStringOutput();            
        }

        /// <summary>
        /// The preview text comes entirely from FormattingStringConfig.Preview; the variable
        /// descriptor argument does not enter the result.
        /// </summary>
        public static string GenerateAnalogPreview(VariableDescriptor variable, string formating_string)
        {
            FormattingStringConfig conf = new FormattingStringConfig(formating_string);
            if (conf != null)
            {
                return conf.Preview;
            }
            return formating_string;
        }

        public override string GeneratePreview()
        {
            return GenerateAnalogPreview(this.m_variable.VariableDescriptor, this.m_formating_string);
        }
    }
    #endregion

    #region Digital Indicator Menu
    /// <summary>
    /// GALDAVEL Digital indicator menu representation
    /// </summary>
    public class GALDAVELMenuDigitalIndicator : GALDAVELMenuItemWithVariable
    {
        private string m_formating_string;
        /// <summary>
        /// A list of value/text pairs; GeneratePreview sizes its sample from the longest text, and
        /// GetHT101MenuDefinitionItemSize adds each text's length.
        /// </summary>
        private List<StateMask> m_states_mapping;

        #region Properties
        public override string Name
        {
            get { return "Digital Indicator"; }
        }

        public List<StateMask> StatesMapping
        {
            get { return m_states_mapping; }
            set {

                // A GetMaxStates result of -1 or lower skips the check; an oversized list only
                // triggers a warning dialog and is still stored.
                if (GetMaxStates(EditedMenuKind) > -1 && value.Count > GetMaxStates(EditedMenuKind) )
                {
                    MessageBox.Show(string.Format("There should be no more than {0} states defined.", GetMaxStates(EditedMenuKind)), MainForm.APPLICATION_NAME, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
                m_states_mapping = value; 
            }
        }

        [Description("Character \"#\"(without quotes) indicates where will be the value shown.\n" +
                    "Using more than one \"#\" aligns value to the right.\n\n" +
                    "val = #### [] will produce this(check spaces)\n" +
                    "val =   OK []\n" +
                    "val =  err [] \n" +
                    "val = unknown []")]
        public string FormatingString
        {
            get { return m_formating_string; }
            set {

                // Both checks only warn with a message box and never reject the value, so a string
                // without '#' or longer than the limit is still stored.
                if (!value.Contains("#"))
                {
                    MessageBox.Show("You have to insert \"#\" character at position, where you want to display variable string.", MainForm.APPLICATION_NAME, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
                if (value.Length > GetMaxFormattingStringLength(EditedMenuKind))
                {
                    MessageBox.Show(string.Format("Formatting string should not be longer than {0} characters!", GetMaxFormattingStringLength(EditedMenuKind)), MainForm.APPLICATION_NAME, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
                m_formating_string = value;
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Defaults to "Status #" with a fresh variable accessor and the OFF/ON mapping from
        /// GenerateDefaultStateMask.
        /// </summary>
        public GALDAVELMenuDigitalIndicator(PersistenceManipulation.MenuKind menuKind) :
            this("Status #", new GALDAVELMenuVariableAccessor(), GenerateDefaultStateMask(), menuKind)
        { }

        public GALDAVELMenuDigitalIndicator(string formating_string, GALDAVELMenuVariableAccessor variable, List<StateMask> states_mapping, PersistenceManipulation.MenuKind menuKind) :
            base(variable, menuKind)
        {
            m_formating_string = formating_string;
            m_states_mapping = states_mapping;
        }
        #endregion

        public override MenuItemType GetItemType()
        {
            return MenuItemType.DigitalIndicator;
        }

        /// <summary>
        /// The '#' runs become "%Ns" through Generate_C_FormatingString, then ReplaceUnicodeChars
        /// adapts the result to the menu kind; the states string from the base class goes in the
        /// last field.
        /// </summary>
        public override string GetHT100MenuDefinitionString(int itemLevel, int subitemsCount )
        {
            string end_string = UnicodeConversion.ReplaceUnicodeChars(Generate_C_FormatingString(m_formating_string), PersistenceManipulation.FormatingStringType.C_plus_plus, EditedMenuKind);
            return string.Format("{0},{1},digitalIndicator,{2},{3},{4},{5},{6}",
                itemLevel,
                subitemsCount,
                this.Variable.VariableDescriptor.GUID,
                this.GetVariableConnectionID(),
                this.GetVariableTypeIDForHT100(),
                end_string,
                GetStatesString(StatesMapping, EditedMenuKind)
                );
        }

        /// <summary>
        /// The size is 160 plus the formatting string length plus every state text's length; for
        /// example, the defaults "Status #" (8), "OFF" (3) and "ON" (2) give 173, and osHeapSize is
        /// reset to 0.
        /// </summary>
        public override int GetHT101MenuDefinitionItemSize(ref int osHeapSize)
        {
            int members_size = 0;

            osHeapSize = 0;

            members_size = 160 + m_formating_string.Length;

            foreach (StateMask item in this.m_states_mapping)
            {
                members_size += item.Text.Length;
            }

            return members_size;
        }

        #region Persistence
        public override void SaveToXML(XmlWriter writer, PersistenceManipulation.FormatingStringType formating_type)
        {
            writer.WriteAttributeString("mType", "http://schemas.example/xml/hmi", "digitalIndicator");
            this.SaveVariableToXML(writer, formating_type);
            SaveFormatingString(writer, formating_type, m_formating_string, EditedMenuKind);

            // Writes one "mapping" element per state with "value" and "text" attributes, which is
            // the shape LoadStateMaskList reads back; in this writer, only the text goes through
            // ReplaceUnicodeChars.
            writer.WriteStartElement("valueStateMappings");
            foreach (StateMask mask in m_states_mapping)
            {
                writer.WriteStartElement("mapping");
                writer.WriteAttributeString("value", XmlConvert.ToString(mask.Value));
                writer.WriteAttributeString("text", UnicodeConversion.ReplaceUnicodeChars(mask.Text, formating_type, EditedMenuKind));
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Assigns the fields directly rather than through the properties, so loading a file never
        /// shows the validation message boxes; a missing "valueStateMappings" keeps the default
        /// OFF/ON list.
        /// </summary>
        public static GALDAVELMenuItem LoadFromXML(XmlNode xmlnode, VariablesConnectionsContainer connectionsContainer, PersistenceManipulation.MenuKind menuKind, VariableSelectorDialog variableSelectorDialog)
        {
            GALDAVELMenuDigitalIndicator item = new GALDAVELMenuDigitalIndicator(menuKind);
            GALDAVELMenuItemWithVariable.LoadVariableFromXML(xmlnode, item, connectionsContainer, variableSelectorDialog);

            foreach (XmlNode node in xmlnode.ChildNodes)
            {
                switch (node.LocalName)
                {
                    case "formatString":
                        item.m_formating_string = node.InnerText;
                        break;
                    case "valueStateMappings":
                        item.m_states_mapping = LoadStateMaskList(node);
                        break;
                    default:
                        break;
                }
            }
            return item;
        }

        /// <summary>
        /// Reads only children named "mapping"; an attribute that is absent leaves that StateMask
        /// member as the parameterless constructor sets it, and a non-integer "value" makes
        /// XmlConvert.ToInt32 throw FormatException.
        /// </summary>
        public static List<StateMask> LoadStateMaskList(XmlNode xmlnode)
        {
            List<StateMask> list = new List<StateMask>();
            StateMask mask;
            XmlAttribute attr;
            foreach (XmlNode node in xmlnode.ChildNodes)
            {
                if ( node.LocalName == "mapping")
                {
                    mask = new StateMask();
                    attr = null;
                    if ((attr = (XmlAttribute)node.Attributes.GetNamedItem("value")) != null)
                    {
                        mask.Value = XmlConvert.ToInt32(attr.Value);
                    }
                    if ((attr = (XmlAttribute)node.Attributes.GetNamedItem("text")) != null)
                    {
                        mask.Text = attr.Value;
                    }
                    list.Add(mask);
                }
            }
            return list;
        }
        #endregion

        /// <summary>
        /// Builds a new list of new StateMask objects from each Value and Text, so editing the
        /// clone's list does not touch this item's list; the variable accessor object itself is
        /// passed on as is.
        /// </summary>
        public override GALDAVELMenuItem Clone()
        {
            List<StateMask> masks = new List<StateMask>();
            foreach (StateMask item in this.m_states_mapping)
            {
                masks.Add(new StateMask(item.Value, item.Text));
            }
            return new GALDAVELMenuDigitalIndicator(this.m_formating_string, this.m_variable, masks, this.EditedMenuKind);
        }

        public override string ToString()
        {
            return m_formating_string + GetVariableFormatedForStringOutput();            
        }

        /// <summary>
        /// If formatting throws ArgumentOutOfRangeException, the preview is retried without states,
        /// which uses the "state" placeholder instead of the longest state text.
        /// </summary>
        public override string GeneratePreview()
        {
            try
            {
                return GeneratePreview(m_formating_string, m_states_mapping);
            }
            catch (ArgumentOutOfRangeException)
            {
                return GeneratePreview(m_formating_string, null);
            }
        }

        /// <summary>
        /// Picks the longest state text as a worst-case sample, turns the '#' runs into a
        /// right-aligned composite format slot, and fills that slot with the sample.
        /// </summary>
        public static string GeneratePreview(string formating_string, List<StateMask> states)
        {
            string longest_text = string.Empty;
            if (states != null)
            {
                foreach (StateMask st in states)
                {
                    if (st.Text.Length > longest_text.Length)
                    {
                        longest_text = st.Text;
                    }
                }
            }
            // Covers a null or empty list and a list whose texts are all empty, so the preview
            // never shows a blank slot.
            if (longest_text == string.Empty)
            {
                longest_text = "state";
            }

            // Finds runs of one or more '#' characters; when there is no '#' at all, the string is
            // returned unformatted.
            string pattern = "(?<crosses>\\#+)";
            Match match = Regex.Match(formating_string, pattern);
            if (match != null && match.Success)
            {
                // Every run is replaced with the width of the first run only; for example, "val =
                // #### []" with the longest text "OK" becomes "val = {0, 4} []" and then "val =
                // OK []".
                string replacement = string.Format("{{0, {0}}}", match.Groups["crosses"].Length.ToString());
                return string.Format(Regex.Replace(formating_string, pattern, replacement), longest_text);
            }
            return formating_string;
        }


        /// <summary>
        /// Converts the editor notation into a printf-style string: "Status #" becomes "Status
        /// %1s". The '%' signs must be doubled before the "%Ns" slots are inserted, or the new
        /// specifiers would be doubled too; for example, "50% ##" becomes "50%% %2s".
        /// </summary>
        public static string Generate_C_FormatingString(string formating_string)
        {
            string result_formating_string = string.Empty;

            // this replacement MUST be applied first always!!

            result_formating_string = formating_string.Replace("%", "%%");

            string pattern = @"(?<crosses>\#+)";
            Match match = Regex.Match(result_formating_string, pattern);
            if (match != null && match.Success)
            {
                // As in the preview, the width comes from the first '#' run, and every run gets
                // that width: "## of ####" becomes "%2s of %2s".
                string replacement = string.Format("%{0}s", match.Groups["crosses"].Length.ToString());
                result_formating_string =  Regex.Replace(result_formating_string, pattern, replacement);
            }

            return result_formating_string;
        }        

        public static void SaveFormatingString(XmlWriter writer, PersistenceManipulation.FormatingStringType formating_type, string formating_string, PersistenceManipulation.MenuKind menuKind)
        {
            SaveFormatingString(writer, formating_type, formating_string, "formatString", menuKind);
        }

        /// <summary>
        /// In C++ mode, writes the printf-style conversion after ReplaceUnicodeChars; otherwise it
        /// writes the raw editor string. The digital setter calls this version, and the analog
        /// setter calls the analog one.
        /// </summary>
        public static void SaveFormatingString(XmlWriter writer, PersistenceManipulation.FormatingStringType formating_type, string formating_string, string localName, PersistenceManipulation.MenuKind menuKind)
        {
            switch (formating_type)
            {
                case PersistenceManipulation.FormatingStringType.C_plus_plus:
                    writer.WriteElementString(localName, UnicodeConversion.ReplaceUnicodeChars(Generate_C_FormatingString(formating_string), formating_type, menuKind));
                    break;
                case PersistenceManipulation.FormatingStringType.C_sharp:
                default:
                    writer.WriteElementString(localName, formating_string);
                    break;
            }
        }

        /// <summary>
        /// Returns a new list on each call, so items created with the defaults never share one
        /// mapping list.
        /// </summary>
        public static List<StateMask> GenerateDefaultStateMask()
        {
            List<StateMask> masks = new List<StateMask>();
            masks.Add(new StateMask(0, "OFF"));
            masks.Add(new StateMask(1, "ON"));
            return masks;
        }


    }
    #endregion

    #region Analog Setter Menu
    /// <summary>
    /// GALDAVEL Analog setter menu representation
    /// </summary>
    public class GALDAVELMenuAnalogSetter : GALDAVELMenuItemWithVariable
    {
        /// <summary>
        /// Kept in editor notation and handled by the analog indicator's static helpers for saving
        /// and preview.
        /// </summary>
        private string m_formating_string;
        /// <summary>
        /// Min, max and step are stored as given; nothing here checks that min is below max or that
        /// step is positive.
        /// </summary>
        private double m_min;
        private double m_max;
        private double m_step;

        #region Properties
        public override string Name
        {
            get { return "Analog Setter"; }
        }

        public double Step { get { return m_step; } set { m_step = value; } }

        public double Max { get { return m_max; } set { m_max = value; } }

        public double Min { get { return m_min; } set { m_min = value; } }

        [Description("If editing formating string directly make sure that you are using '#' character only for number formating(not as prefuix or sufix of number).")]
        [Editor(typeof(FormatingStringDescriptorUITypeEditor), typeof(UITypeEditor))]
        public string FormatingString
        {
            get { return m_formating_string; }
            set { m_formating_string = value; }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// The defaults are a setpoint label around the default number placeholder and a range of 0
        /// to 100 with step 1.
        /// </summary>
        public GALDAVELMenuAnalogSetter(PersistenceManipulation.MenuKind menuKind) :
            this("Setpt. " + FormattingStringConfig.DefaultFormattingString + " °C", new GALDAVELMenuVariableAccessor(), 0.0, 100.0, 1.0, menuKind)
        { }
        public GALDAVELMenuAnalogSetter(string formating_string, GALDAVELMenuVariableAccessor variable, double min, double max, double step, PersistenceManipulation.MenuKind menuKind) :
            base(variable, menuKind)
        {
            m_formating_string = formating_string;
            m_min = min;
            m_max = max;
            m_step = step;
        }
        #endregion

        public override MenuItemType GetItemType()
        {
            return MenuItemType.AnalogSetter;
        }

        /// <summary>
        /// Min, max and step use the invariant culture so the decimal separator is always '.'; in a
        /// culture that writes 0.5 as "0,5", the comma would split one field into two.
        /// </summary>
        public override string GetHT100MenuDefinitionString(int itemLevel, int subitemsCount)
        {
            FormattingStringConfig conf = new FormattingStringConfig(this.m_formating_string);
            string end_string = this.m_formating_string;
            if (conf != null)
            {
                end_string = UnicodeConversion.ReplaceUnicodeChars(conf.Resulting_C_FormattingStringForHT100, PersistenceManipulation.FormatingStringType.C_plus_plus, EditedMenuKind);
            }
            return string.Format("{0},{1},analogSetter,{2},{3},{4},{5},{6},{7},{8}",
                itemLevel,
                subitemsCount,
                this.Variable.VariableDescriptor.GUID,
                this.GetVariableConnectionID(),
                this.GetVariableTypeIDForHT100(),
                this.Min.ToString(System.Globalization.CultureInfo.InvariantCulture),
                this.Max.ToString(System.Globalization.CultureInfo.InvariantCulture),
                this.Step.ToString(System.Globalization.CultureInfo.InvariantCulture),
                end_string
                );
        }

        /// <summary>
        /// The size is 144 plus the formatting string length; for example, a 15-character string
        /// gives 159, and osHeapSize is reset to 0.
        /// </summary>
        public override int GetHT101MenuDefinitionItemSize(ref int osHeapSize)
        {
            int members_size = 0;

            osHeapSize = 0;

            members_size = 144 + this.m_formating_string.Length;
            return members_size;
        }

        #region Persistence
        /// <summary>
        /// Reuses the analog indicator's formatting-string writer, and then writes min, max and
        /// step through XmlConvert so they round-trip regardless of culture.
        /// </summary>
        public override void SaveToXML(XmlWriter writer, PersistenceManipulation.FormatingStringType formating_type)
        {
            writer.WriteAttributeString("mType", "http://schemas.example/xml/hmi", "analogSetter");
            this.SaveVariableToXML(writer, formating_type);
            GALDAVELMenuAnalogIndicator.SaveFormatingString(writer, formating_type, m_formating_string, EditedMenuKind);
            writer.WriteElementString("min", XmlConvert.ToString(m_min));
            writer.WriteElementString("max", XmlConvert.ToString(m_max));
            writer.WriteElementString("step", XmlConvert.ToString(m_step));
        }

        public static GALDAVELMenuItem LoadFromXML(XmlNode xmlnode, VariablesConnectionsContainer connectionsContainer, PersistenceManipulation.MenuKind menuKind, VariableSelectorDialog variableSelectorDialog)
        {
            GALDAVELMenuAnalogSetter item = new GALDAVELMenuAnalogSetter(menuKind);
            GALDAVELMenuItemWithVariable.LoadVariableFromXML(xmlnode, item, connectionsContainer, variableSelectorDialog);

            foreach (XmlNode node in xmlnode.ChildNodes)
            {
                switch (node.LocalName)
                {
                    case "formatString":
                        item.FormatingString = node.InnerText;
                        break;
                    case "min":
                        item.Min = XmlConvert.ToDouble(node.InnerText);
                        break;
                    case "max":
                        item.Max = XmlConvert.ToDouble(node.InnerText);
                        break;
                    case "step":
                        item.Step = XmlConvert.ToDouble(node.InnerText);
                        break;
                    default:
                        break;
                }
            }
            return item;
        }
        #endregion

        public override GALDAVELMenuItem Clone()
        {
            return new GALDAVELMenuAnalogSetter(this.m_formating_string, this.m_variable, this.m_min, this.m_max, this.m_step, EditedMenuKind);
        }

        public override string ToString()
        {
            return m_formating_string + GetVariableFormatedForStringOutput();            
        }

        public override string GeneratePreview()
        {
            return GALDAVELMenuAnalogIndicator.GenerateAnalogPreview(this.m_variable.VariableDescriptor, this.m_formating_string);
        }

    }
    #endregion

    #region Digital Setter Menu
    /// <summary>
    /// GALDAVEL Digital Setter menu representation
    /// </summary>
    public class GALDAVELMenuDigitalSetter : GALDAVELMenuItemWithVariable
    {
        /// <summary>
        /// Uses the same '#' notation as the digital indicator, and is converted and previewed by
        /// its static helpers.
        /// </summary>
        private string m_formating_string;
        private List<StateMask> m_states_mapping;
        /// <summary>
        /// The time function flag, default value and duration are written to both the HT100 line
        /// and the XML in this same order.
        /// </summary>
        private bool m_time_function;
        private int m_default_value;
        private int m_duration;

        #region Properties
        public override string Name
        {
            get { return "Digital Setter"; }
        }

        /// <summary>
        /// The value is clamped into 0 to 255, so 300 becomes 255 and -5 becomes 0; the constructor
        /// assigns the field directly and does not clamp.
        /// </summary>
        public int Duration { get { return m_duration; } set { m_duration = Math.Min(Math.Max(0, value), 255); } }

        public int DefaultValue { get { return m_default_value; } set { m_default_value = value; } }

        public bool TimeFunction { get { return m_time_function; } set { m_time_function = value; } }

        public List<StateMask> StatesMapping
        {
            get { return m_states_mapping; }
            set {
                if (GetMaxStates(EditedMenuKind) > -1 && value.Count > GetMaxStates(EditedMenuKind))
                {
                    MessageBox.Show(string.Format("There should be no more than {0} states defined.", GetMaxStates(EditedMenuKind)), MainForm.APPLICATION_NAME, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
                m_states_mapping = value; }
        }

        [Description("Character \"#\"(without quotes) indicates where will be the value shown.\n" +
                    "Using more than one \"#\" aligns value to the right.\n\n" +
                    "val = #### [] will produce this(check spaces)\n" +
                    "val =   OK []\n" +
                    "val =  err [] \n" +
                    "val = unknown []")]
        public string FormatingString
        {
            get { return m_formating_string; }
            set
            {

                if (!value.Contains("#"))
                {
                    MessageBox.Show("You have to insert \"#\" character at position, where you want to display variable string.", MainForm.APPLICATION_NAME, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
                if (value.Length > GetMaxFormattingStringLength(EditedMenuKind))
                {
                    MessageBox.Show(string.Format("Formatting string should not be longer than {0} characters!", GetMaxFormattingStringLength(EditedMenuKind)), MainForm.APPLICATION_NAME, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
                
                m_formating_string = value; 
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Defaults to "Enable #", the OFF/ON mapping, no time function, a default value of 0 and a
        /// duration of 5.
        /// </summary>
        public GALDAVELMenuDigitalSetter(PersistenceManipulation.MenuKind menuKind) :
            this("Enable #", new GALDAVELMenuVariableAccessor(), GALDAVELMenuDigitalIndicator.GenerateDefaultStateMask(), false, 0, 5, menuKind)
        { }

        public GALDAVELMenuDigitalSetter(string formating_string, GALDAVELMenuVariableAccessor variable, List<StateMask> states_mapping, bool time_function, int default_value, int duration, PersistenceManipulation.MenuKind menuKind) :
            base(variable, menuKind)
        {
            m_formating_string = formating_string;
            m_states_mapping = states_mapping;
            m_time_function = time_function;
            m_default_value = default_value;
            m_duration = duration;
        }
        #endregion

        public override MenuItemType GetItemType()
        {
            return MenuItemType.DigitalSetter;
        }

        /// <summary>
        /// The field order is level, subitem count, the type tag, GUID, connection ID, variable
        /// type, the time function flag, default value, duration, the converted formatting string
        /// and the states string.
        /// </summary>
        public override string GetHT100MenuDefinitionString(int itemLevel, int subitemsCount)
        {
            string end_string = UnicodeConversion.ReplaceUnicodeChars(GALDAVELMenuDigitalIndicator.Generate_C_FormatingString(m_formating_string), PersistenceManipulation.FormatingStringType.C_plus_plus, EditedMenuKind);
            return string.Format("{0},{1},digitalSetter,{2},{3},{4},{5},{6},{7},{8},{9}",
                itemLevel,
                subitemsCount,
                this.Variable.VariableDescriptor.GUID,
                this.GetVariableConnectionID(),
                this.GetVariableTypeIDForHT100(),
                GALDAVELMenuItem.GetBoolString(this.TimeFunction),
                this.DefaultValue,
                this.Duration,
                end_string,
                GALDAVELMenuItemWithVariable.GetStatesString(StatesMapping, EditedMenuKind)
                );
        }

        /// <summary>
        /// The size is 184 plus the formatting string length plus each state text's length; for
        /// example, the defaults "Enable #", "OFF" and "ON" give 197, and osHeapSize is reset to 0.
        /// </summary>
        public override int GetHT101MenuDefinitionItemSize(ref int osHeapSize)
        {
            int members_size = 0;

            osHeapSize = 0;

            members_size = 184 + this.m_formating_string.Length;
            foreach (StateMask item in this.m_states_mapping)
            {
                members_size += item.Text.Length;
            }
            return members_size;
        }

        #region Persistence
        /// <summary>
        /// The mapping block matches the digital indicator's layout, so both kinds share
        /// LoadStateMaskList when loading.
        /// </summary>
        public override void SaveToXML(XmlWriter writer, PersistenceManipulation.FormatingStringType formating_type)
        {
            writer.WriteAttributeString("mType", "http://schemas.example/xml/hmi", "digitalSetter");
            this.SaveVariableToXML(writer, formating_type);
            GALDAVELMenuDigitalIndicator.SaveFormatingString(writer, formating_type, m_formating_string, EditedMenuKind);

            writer.WriteStartElement("valueStateMappings");
            foreach (StateMask mask in m_states_mapping)
            {
                writer.WriteStartElement("mapping");
                writer.WriteAttributeString("value", XmlConvert.ToString(mask.Value));
                writer.WriteAttributeString("text", UnicodeConversion.ReplaceUnicodeChars(mask.Text, formating_type, EditedMenuKind));
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            // These three are written after the mapping block; LoadFromXML matches elements by
            // name, so their order is not needed for reading.
            writer.WriteElementString("timeFunction", XmlConvert.ToString(m_time_function));
            writer.WriteElementString("defaultValue", XmlConvert.ToString(m_default_value));
            writer.WriteElementString("duration", XmlConvert.ToString(m_duration));
        }

        /// <summary>
        /// The formatting string and mappings are set through the fields without warnings, while
        /// the other values go through the properties.
        /// </summary>
        public static GALDAVELMenuItem LoadFromXML(XmlNode xmlnode, VariablesConnectionsContainer connectionsContainer, PersistenceManipulation.MenuKind menuKind, VariableSelectorDialog variableSelectorDialog)
        {
            GALDAVELMenuDigitalSetter item = new GALDAVELMenuDigitalSetter(menuKind);
            GALDAVELMenuItemWithVariable.LoadVariableFromXML(xmlnode, item, connectionsContainer, variableSelectorDialog);

            foreach (XmlNode node in xmlnode.ChildNodes)
            {
                switch (node.LocalName)
                {
                    case "formatString":
                        item.m_formating_string = node.InnerText;
                        break;
                    case "valueStateMappings":
                        item.m_states_mapping = GALDAVELMenuDigitalIndicator.LoadStateMaskList(node);
                        break;
                    case "timeFunction":
                        item.TimeFunction = XmlConvert.ToBoolean(node.InnerText);
                        break;
                    case "defaultValue":
                        item.DefaultValue = XmlConvert.ToInt32(node.InnerText);
                        break;
                    case "duration":
                        // Routing through the Duration property applies the 0 to 255 clamp to
                        // loaded values too.
                        item.Duration = XmlConvert.ToInt32(node.InnerText);
                        break;
                    default:
                        break;
                }
            }
            return item;
        }
        #endregion

        /// <summary>
        /// Copies each StateMask into a new list, so the states can be edited on the clone without
        /// changing the original.
        /// </summary>
        public override GALDAVELMenuItem Clone()
        {
            List<StateMask> masks = new List<StateMask>();
            foreach (StateMask item in this.m_states_mapping)
            {
                masks.Add(new StateMask(item.Value, item.Text));
            }
            return new GALDAVELMenuDigitalSetter(this.m_formating_string, this.m_variable, masks, this.m_time_function, this.m_default_value, this.m_duration, this.EditedMenuKind);
        }

        public override string ToString()
        {
            return m_formating_string + GetVariableFormatedForStringOutput();            
        }

        /// <summary>
        /// Same fallback as the digital indicator: if ArgumentOutOfRangeException is thrown, the
        /// preview is retried with no states, giving the "state" placeholder.
        /// </summary>
        public override string GeneratePreview()
        {
            try
            {
                return GALDAVELMenuDigitalIndicator.GeneratePreview(m_formating_string, m_states_mapping);
            }
            catch (ArgumentOutOfRangeException)
            {
                return GALDAVELMenuDigitalIndicator.GeneratePreview(m_formating_string, null);
            }
        }
    }
    #endregion
}
