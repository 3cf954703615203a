/*
 * Models the items of a menu tree that is edited in a property grid, and estimates how much target
 * memory a whole tree needs. An abstract base fixes each item's target menu kind at construction
 * and holds the per-kind limits. Its static routines walk a WinForms TreeNode tree whose Tag
 * values are menu items. For one target they sum fixed per-type byte costs; for the other they add
 * up sizes reported by each item's virtual GetHT101MenuDefinitionItemSize. A second abstract layer
 * binds items to a controller variable, stores it as XML attributes and builds comma-separated
 * state lists capped per kind. Static text and login items implement serialisation, cloning,
 * preview and definition strings, and add text lengths to the size estimate.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Windows.Forms;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using RALROVO.Utilities.CodeSnippets;
using System.ComponentModel;
using RALROVO.JalmeDor.SCADA.Prototype.GALDAVELMenu.PropertyGridImplementation;
using System.Drawing.Printing;
using RALROVO.JalmeDor.SCADA.Application.Shared.Variables;



namespace RALROVO.JalmeDor.SCADA.Prototype.GALDAVELMenu
{
#pragma warning disable 592 , 618
    /// <summary>
    /// Abstract base for every menu tree item. The kind passed to the constructor fixes which
    /// target's limits apply for the item's whole lifetime. The static members below work on entire
    /// TreeNodeCollection trees rather than on a single item.
    /// </summary>
    public abstract class GALDAVELMenuItem
    {
        /// <summary>
        /// A cap of -1 means unlimited. GetStatesString and GetStatesMappingString only stop early
        /// when the cap is above -1, so GALDAVEL state lists are never truncated, while HT100 and
        /// HT101 lists stop after eight entries.
        /// </summary>
        public const int MAX_GALDAVEL_STATES = -1;
        public const int MAX_HT100_STATES = 8;
        public const int MAX_HT101_STATES = 8;

        /// <summary>
        /// Text length limits returned by GetMaxFormattingStringLength; HT101 has no own value and
        /// shares the HT100 limit of 20.
        /// </summary>
        public const int MAX_GALDAVEL_DISPLAY_DIGITS_COUNT = 16;
        public const int MAX_HT100_DISPLAY_DIGITS_COUNT = 20;

        public const int MAX_GALDAVEL_DISPLAY_LINES_COUNT = 3;
        public const int MAX_HT100_DISPLAY_LINES_COUNT = 4;

        public const int MAX_GALDAVEL_MENU_ITEMS_COUNT = 100;
        public const int MAX_HT100_MENU_ITEMS_COUNT = 32;
        /// <summary>
        /// Largest int value; GetMaxStates also returns it for any kind it does not list.
        /// </summary>
        public const int MAX_HT101_MENU_ITEMS_COUNT = Int32.MaxValue;

        /// <summary>
        /// Byte budgets compared against the summed estimates. HT100 has one budget, while HT101
        /// has separate application heap and OS heap budgets, and both of those are checked in
        /// CheckHT101MenuDefinitionSize.
        /// </summary>
        public const int MAX_HT100_MENU_SIZE = 36096;
        public const int MAX_HT101_MENU_SIZE_APP_HEAP = 170212;
        public const int MAX_HT101_MENU_SIZE_OS_HEAP = 14312;

        /// <summary>
        /// Assigned only in the constructor and exposed read-only through EditedMenuKind, so an
        /// item cannot change target after creation; the concrete Clone overrides pass it on to the
        /// copy.
        /// </summary>
        private PersistenceManipulation.MenuKind m_MenuKind;

        #region abstract members
        /// <summary>
        /// Hidden from the property grid; concrete items return a fixed display label.
        /// </summary>
        [Browsable(false)]
        public abstract string Name
        {
            get;
        }

        public abstract void SaveToXML(XmlWriter xmlWriter, PersistenceManipulation.FormatingStringType formating_type);

        /// <summary>
        /// It is important to clone ALL properties - not only those relevant to the HMI menu!!!
        /// </summary>
        /// <returns></returns>
        public abstract GALDAVELMenuItem Clone();

        public abstract string GeneratePreview();

        /// <summary>
        /// For preparation of MenuDefinition in TouchGraphEditor
        /// </summary>
        /// <returns></returns>
        public abstract MenuItemType GetItemType();

        /// <summary>
        /// For StateIndicator Handle v 1.4
        /// </summary>
        /// <param name="itemLevel">Item level in tree that was used when constructing state subitems.</param>
        /// <returns>Nodetree HT100 menu definition item string.</returns>
        public abstract string GetHT100MenuDefinitionString(int itemLevel, int subitemsCount);
        #endregion

        #region class properties

        /// <summary>
        /// Original version menu kind (GALDAVEL, HT100 or HT101).
        /// </summary>
        [Browsable(false)]
        public PersistenceManipulation.MenuKind EditedMenuKind
        {
            get { return m_MenuKind; }
        }

        #endregion

        public GALDAVELMenuItem(PersistenceManipulation.MenuKind menuKind)
        {
            m_MenuKind = menuKind;
        }

        /// <summary>
        /// Generate non empty value for "true".
        /// </summary>
        /// <param name="what"></param>
        /// <returns></returns>
        public static string GetBoolString(bool what)
        {
            // True maps to "1" and false to "0", so both values yield a non-empty one-character
            // string.
            return what ? "1" : "0";
        }

        /// <summary>
        /// Get maximal formatting string length.
        /// </summary>
        /// <param name="menuKind">Menu kind for which string length should be returned.</param>
        /// <returns></returns>
        public static int GetMaxFormattingStringLength(PersistenceManipulation.MenuKind menuKind)
        {
            // Unknown kinds fall through to int.MaxValue, which makes the length checks in the
            // Text setters never warn.
            switch (menuKind)
            {
                case PersistenceManipulation.MenuKind.mkGALDAVEL:
                    return MAX_GALDAVEL_DISPLAY_DIGITS_COUNT;
                case PersistenceManipulation.MenuKind.mkHT100:
                case PersistenceManipulation.MenuKind.mkHT101:
                    return MAX_HT100_DISPLAY_DIGITS_COUNT;
                default:
                    return int.MaxValue;
            }
        }

        /// <summary>
        /// Checks HT100 MenuDefinition size.
        /// </summary>
        /// <param name="nodes">Nodes collection.</param>
        /// <returns>false if size is out of range (36096 Bytes) true otherwise.</returns>
        public static bool CheckHT100MenuDefinitionSize(TreeNodeCollection nodes)
        {
            int size = 0;

            // A null collection counts as an empty tree and passes the check.
            if (nodes != null)
            {
                foreach (TreeNode node in nodes)
                {
                    size += GetNodeTreeHT100MenuDefinitionItemsSize(node);
                }

                // The budget is inclusive: a tree estimated at exactly 36096 bytes still returns
                // true.
                if (size > MAX_HT100_MENU_SIZE)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Get HT100 remaining memory for MenuDefinition.
        /// </summary>
        /// <param name="nodes">Nodes collection.</param>
        /// <returns>0% if size is out of range (36096 Bytes), remaining percentage otherwise.</returns>
        public static int GetHT100MenuDefinitionRemainingMemory(TreeNodeCollection nodes)
        {
            int size = 0;

            if (nodes != null)
            {
                foreach (TreeNode node in nodes)
                {
                    size += GetNodeTreeHT100MenuDefinitionItemsSize(node);
                }

                if (size > MAX_HT100_MENU_SIZE)
                    return 0;
            }

            // The cast truncates toward zero. Example: a tree estimated at 18048 bytes gives
            // (36096 - 18048) / 36096 * 100 = 50, and one at 36000 bytes gives 0.27, truncated to
            // 0. A null collection yields 100.
            return (int)(((MAX_HT100_MENU_SIZE - size) / (double)MAX_HT100_MENU_SIZE) * 100);
        }

        /// <summary>
        /// return node tree size in Bytes (wanted bits ... who can wait and double it ?)
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public static int GetNodeTreeHT100MenuDefinitionItemsSize(TreeNode node)
        {
            int sizeInBytes = 0;

            // Every node's Tag must hold a GALDAVELMenuItem; the item's type selects a fixed byte
            // cost, and any type not listed adds 0. Text lengths play no part in this estimate.
            // Example: a DigitalSetter with two StaticText children totals 372 + 168 + 168 = 708
            // bytes.
            switch ((node.Tag as GALDAVELMenuItem).GetItemType())
            {
                case MenuItemType.AlarmStatus:
                    sizeInBytes = 228;
                    break;
                case MenuItemType.AnalogIndicator:
                    sizeInBytes = 196;
                    break;
                case MenuItemType.AnalogSetter:
                    sizeInBytes = 228;
                    break;
                case MenuItemType.DateTime:
                    sizeInBytes = 192;
                    break;
                case MenuItemType.DigitalIndicator:
                    sizeInBytes = 348;
                    break;
                case MenuItemType.DigitalSetter:
                    sizeInBytes = 372;
                    break;
                case MenuItemType.Login:
                    sizeInBytes = 168;
                    break;
                case MenuItemType.StaticText:
                    sizeInBytes = 168;
                    break;
                case MenuItemType.TpgBool:
                    sizeInBytes = 260;
                    break;
                case MenuItemType.TpgDouble:
                    sizeInBytes = 252;
                    break;
                case MenuItemType.TpgInt:
                    sizeInBytes = 388;
                    break;
            }
            

            // Recurses depth-first through the children, so the returned value covers the whole
            // subtree, not only this node.
            if (node.Nodes != null)
            {
                foreach (TreeNode n in node.Nodes)
                {
                    sizeInBytes += GetNodeTreeHT100MenuDefinitionItemsSize(n);
                }
            }

            return sizeInBytes;
        }
        #region HT101 MenuDefinitionSupport

        /// <summary>
        /// Checks HT101 MenuDefinition size.
        /// </summary>
        /// <param name="nodes">Nodes collection.</param>
        /// <returns>false if size is out of range true otherwise.</returns>
        public static bool CheckHT101MenuDefinitionSize(TreeNodeCollection nodes)
        {
            // Both counters accumulate across all top-level nodes and their descendants through
            // the ref parameters of the recursive walk.
            int appHeapSize = 0;
            int osHeapSize = 0;

            if (nodes != null)
            {
                foreach (TreeNode node in nodes)
                {
                    GetNodeTreeHT101MenuDefinitionItemsSize(node, ref appHeapSize, ref osHeapSize);
                }

                // Fails if either heap exceeds its budget; a total equal to a budget still passes.
                if (appHeapSize > MAX_HT101_MENU_SIZE_APP_HEAP || osHeapSize > MAX_HT101_MENU_SIZE_OS_HEAP)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Get HT101 remaining memory for MenuDefinition.
        /// </summary>
        /// <param name="nodes">Nodes collection.</param>
        /// <returns>0% if application heap size is out of range, remaining percentage otherwise.</returns>
        public static int GetHT101MenuDefinitionRemainingMemory(TreeNodeCollection nodes, ref int osHeapRemaining)
        {
            int appHeapSize = 0;
            int osHeapSize = 0;

            if (nodes != null)
            {
                foreach (TreeNode node in nodes)
                {
                    GetNodeTreeHT101MenuDefinitionItemsSize(node, ref appHeapSize, ref osHeapSize);
                }

                // When the application heap is over budget, the method returns 0 before assigning
                // osHeapRemaining, so the caller's variable keeps whatever value it held.
                if (appHeapSize > MAX_HT101_MENU_SIZE_APP_HEAP)
                    return 0;
            }

            // Unlike the application percentage, the OS heap percentage is clamped at 0 with
            // Math.Max. Example: 7156 bytes of OS heap gives 50, and any total above 14312 gives
            // 0.
            osHeapRemaining = (int)Math.Max(((MAX_HT101_MENU_SIZE_OS_HEAP - osHeapSize) / (double)MAX_HT101_MENU_SIZE_OS_HEAP) * 100, 0);
            return (int)(((MAX_HT101_MENU_SIZE_APP_HEAP - appHeapSize) / (double)MAX_HT101_MENU_SIZE_APP_HEAP) * 100);
        }

        /// <summary>
        /// return node tree size in Bytes (wanted bits ... who can wait and double it ?)
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public static void GetNodeTreeHT101MenuDefinitionItemsSize(TreeNode node, ref int appHeapSize, ref int osHeapSize)
        {
            // additionalHeapSize is overwritten by the item's own estimate, so each node adds its
            // OS heap share exactly once. Example: a TpgBool node adds 296 to the application heap
            // and 96 to the OS heap.
            int additionalHeapSize = 0;
            appHeapSize += (node.Tag as GALDAVELMenuItem).GetHT101MenuDefinitionItemSize(ref additionalHeapSize);
            osHeapSize += additionalHeapSize;

            if (node.Nodes != null)
            {
                foreach (TreeNode n in node.Nodes)
                {
                    GetNodeTreeHT101MenuDefinitionItemsSize(n, ref appHeapSize, ref osHeapSize);
                }
            }
        }

        /// <summary>
        /// Returns the application heap bytes for one item and reports OS heap bytes through
        /// osHeapSize. osHeapSize is reset to 0 first, so a reused caller variable never carries
        /// the previous item's value. Only the three Tpg types use OS heap, 96 bytes each. The
        /// static text and login items override this to add their string lengths.
        /// </summary>
        public virtual int GetHT101MenuDefinitionItemSize(ref int osHeapSize)
        {
            int sizeInBytes = 0;
            osHeapSize = 0;
            switch (GetItemType())
            {
                case MenuItemType.AlarmStatus:
                    sizeInBytes = 136;
                    break;
                case MenuItemType.AnalogIndicator:
                    sizeInBytes = 104;
                    break;
                case MenuItemType.AnalogSetter:
                    sizeInBytes = 144;
                    break;
                case MenuItemType.DateTime:
                    sizeInBytes = 136;
                    break;
                case MenuItemType.DigitalIndicator:
                    sizeInBytes = 160; 
                    break;
                case MenuItemType.DigitalSetter:
                    sizeInBytes = 184;
                    break;
                case MenuItemType.Login:
                    sizeInBytes = 88;
                    break;
                case MenuItemType.StaticText:
                    sizeInBytes = 48;
                    break;
                case MenuItemType.TpgBool:
                    sizeInBytes = 296;
                    osHeapSize = 96;
                    break;
                case MenuItemType.TpgDouble:
                    sizeInBytes = 280;
                    osHeapSize = 96;
                    break;
                case MenuItemType.TpgInt:
                    sizeInBytes = 296;
                    osHeapSize = 96;
                    break;
            }

            return sizeInBytes;
        }
        #endregion
    }

    /// <summary>
    /// Menu item bound to a controller variable through a GALDAVELMenuVariableAccessor.
    /// </summary>
    public abstract class GALDAVELMenuItemWithVariable : GALDAVELMenuItem
    {
        #region protected class members
        /// <summary>
        /// Underlying variable accessor.
        /// </summary>
        protected GALDAVELMenuVariableAccessor m_variable;
        #endregion



        #region class public properties
        /// <summary>
        /// Shown in the property grid with a custom editor that lets the user pick or change the
        /// bound variable.
        /// </summary>
        [Description("Expand to change attached value.")]
        [Editor(typeof(GALDAVELMenuVariableAccessorUITypeEditor), typeof(UITypeEditor))]
        public virtual GALDAVELMenuVariableAccessor Variable
        {
            get { return m_variable; }
            set
            {
                m_variable = value;
                // Items implementing IBECKMenuItemUpdatableByVariableValue refresh themselves from
                // the new accessor on every assignment, including the one made by
                // LoadVariableFromXML. The constructor writes the field directly, so no refresh
                // happens at construction.
                if (this is IBECKMenuItemUpdatableByVariableValue)
                    (this as IBECKMenuItemUpdatableByVariableValue).UpdateByVariable();
            }
        }
        #endregion

        public GALDAVELMenuItemWithVariable(GALDAVELMenuVariableAccessor variableAccessor, PersistenceManipulation.MenuKind menuKind)
            : base(menuKind)
        {
            m_variable = variableAccessor;
        }

        /// <summary>
        /// Rename variable if new version of variable name exist.
        /// </summary>
        /// <param name="old_part_of_name"></param>
        /// <param name="new_part_of_name"></param>
        /// <returns></returns>
        public bool RenameVariable(string old_part_of_name, string new_part_of_name)
        {
            return false;
        }

        protected string GetVariableFormatedForStringOutput()
        {
            // Output is five spaces followed by the variable name in parentheses, for example "
            // (Speed)".
            return string.Format("     ({0})", m_variable.VariableDescriptor.Name);
        }

        /// <summary>
        /// Returns the index of the first connection whose provider connection string equals the
        /// variable's own connection string. It also returns 0 when there is no accessor, no
        /// connections or no match, so a result of 0 cannot tell these cases from a real match at
        /// index 0.
        /// </summary>
        internal int GetVariableConnectionID()
        {
            if (m_variable != null && m_variable.VariablesConnections != null)
            {
                for (int i = 0; i < m_variable.VariablesConnections.ConnectionsCount; i++)
                {
                    if (m_variable.VariablesConnections[i].VariablesProvider.ConnectionString == m_variable.VariableDescriptor.ConnectionString)
                    {
                        return i;
                    }
                }
            }

            return 0;
        }

        internal int GetVariableTypeIDForHT100()
        {
            if (m_variable != null)
            {
                // BOOL, INT and FLOAT map to 1, 2 and 3; a null accessor or any other type gives
                // 0.
                switch (m_variable.VariableDescriptor.Type)
                {
                    case VariableDescriptor.AlvoTixVariableType.BOOL:
                        return 1;
                    case VariableDescriptor.AlvoTixVariableType.INT:
                        return 2;
                    case VariableDescriptor.AlvoTixVariableType.FLOAT:
                        return 3;
                }
            }

            return 0;
        }

        /// <summary>
        /// Derives the name of a companion output variable by text substitution and looks it up on
        /// the same connection. Example: with endings "_in" and "_out", "Level_in" becomes
        /// "Level_out". Replace changes every occurrence of tpgVariableEnd, not only the trailing
        /// one.
        /// </summary>
        public static Guid GetTPGOutputVariableGuid(GALDAVELMenuVariableAccessor variable, string tpgVariableEnd, string tpgOutputVariableEnd, bool showErrorMessage)
        {
            string name, name_output;

            if (variable != null && variable.VariableDescriptor != null)
            {
                name = variable.VariableDescriptor.Name;

                if (name.EndsWith(tpgVariableEnd))
                {
                    name_output = name.Replace(tpgVariableEnd, tpgOutputVariableEnd);

                    if (variable.VariablesConnections != null)
                    {
                        VariableDescriptor output_variable = variable.VariablesConnections.FindVariable(variable.VariableDescriptor.ConnectionString, name_output);

                        // A variable that is found but has an empty GUID is treated as missing.
                        // The message box appears only in the missing case and only when
                        // showErrorMessage is true; every failure path ends in Guid.Empty.
                        if (output_variable != null && output_variable.GUID != Guid.Empty)
                        {
                            return output_variable.GUID;
                        }
                        else if (showErrorMessage)
                        {
                            MessageBox.Show(string.Format("Variable {0} not found. This variable contains TPG output.\n\nTry to retrieve all variables (not just OPC variables) to solve this problem.", name_output));
                        }
                    }
                }
            }

            return Guid.Empty;
        }

        /// <summary>
        /// Writes "value,text," for each state and then trims the trailing comma. Example: states
        /// (0, "Off") and (1, "On") give "0,Off,1,On", and an empty list gives "". Kinds not listed
        /// in the switch keep the -1 cap and are not truncated.
        /// </summary>
        public static string GetStatesString(List<StateMask> states, PersistenceManipulation.MenuKind menuKind)
        {
            string statesText = "";
            int count = 0;
            int maxCount = -1; //no limit

            switch (menuKind)
            {
                case PersistenceManipulation.MenuKind.mkGALDAVEL:
                    maxCount = GALDAVELMenuItem.MAX_GALDAVEL_STATES;
                    break;
                case PersistenceManipulation.MenuKind.mkHT100:
                    maxCount = GALDAVELMenuItem.MAX_HT100_STATES;
                    break;
                case PersistenceManipulation.MenuKind.mkHT101:
                    maxCount = GALDAVELMenuItem.MAX_HT101_STATES;
                    break;
            }

            foreach (StateMask sm in states)
            {
                if (maxCount > -1)
                {
                    // The check stops once maxCount entries have been written, so with a
                    // cap of 8 eight states are written.
                    if (count++ >= maxCount)
                        break;
                }

                statesText += string.Format("{0},{1},", sm.Value, sm.Text);
            }

            // Every pair ends in exactly one comma, so dropping the final character leaves no
            // trailing separator; an empty result is returned unchanged.
            return (statesText.Length > 0 ? statesText.Remove(statesText.Length - 1) : statesText);
        }

        /// <summary>
        /// Same output format and per-kind cap as GetStatesString, but each pair is a dictionary
        /// key and its value.
        /// </summary>
        public static string GetStatesMappingString(Dictionary<int, string> states, PersistenceManipulation.MenuKind menuKind)
        {
            string statesText = "";
            int maxCount = -1; //no limit
            switch (menuKind)
            {
                case PersistenceManipulation.MenuKind.mkGALDAVEL:
                    maxCount = GALDAVELMenuItem.MAX_GALDAVEL_STATES;
                    break;
                case PersistenceManipulation.MenuKind.mkHT100:
                    maxCount = GALDAVELMenuItem.MAX_HT100_STATES;
                    break;
                case PersistenceManipulation.MenuKind.mkHT101:
                    maxCount = GALDAVELMenuItem.MAX_HT101_STATES;
                    break;
            }

            int count = 0;
            // Order follows dictionary enumeration order, and the same maxCount cut-off
            // applies.
            Dictionary<int, string>.Enumerator enumerator = states.GetEnumerator();
            while (enumerator.MoveNext())
            {
                if (maxCount > -1)
                {
                    if (count++ >= maxCount)
                        break;
                }

                statesText += string.Format("{0},{1},", enumerator.Current.Key, enumerator.Current.Value);
            }

            return (statesText.Length > 0 ? statesText.Remove(statesText.Length - 1) : statesText);
        }

        /// <summary>
        /// Writes only attributes, so the writer must be inside an open element start tag, and
        /// m_variable and its descriptor must be non-null. The sId and cId names and namespace must
        /// match those that LoadVariableFromXML reads back.
        /// </summary>
        public void SaveVariableToXML(XmlWriter writer, PersistenceManipulation.FormatingStringType formating_type)
        {
            writer.WriteAttributeString("sId", XmlSchemaExtentions.ESGID_NS, m_variable.VariableDescriptor.Name);
            writer.WriteAttributeString("cId", XmlSchemaExtentions.ESGID_NS, m_variable.VariableDescriptor.ConnectionString);
        }

        public static void LoadVariableFromXML(XmlNode xmlnode, GALDAVELMenuItemWithVariable bmi, VariablesConnectionsContainer connectionsContainer, VariableSelectorDialog variableSelectorDialog)
        {
            // A null item is ignored, and nothing is read from the node.
            if (bmi != null)
            {
                string variable_name = string.Empty;
                string device_name = string.Empty;
                XmlAttribute attr = null;

                // A missing attribute leaves its name empty rather than failing.
                attr = xmlnode.Attributes.GetNamedItem("sId", XmlSchemaExtentions.ESGID_NS) as XmlAttribute;
                if(attr != null)
                    variable_name = attr.Value;
                
                attr = xmlnode.Attributes.GetNamedItem("cId", XmlSchemaExtentions.ESGID_NS) as XmlAttribute;
                if(attr != null)
                    device_name = attr.Value;

                VariableDescriptor variableDescriptor;

                // Only when both names are empty is the Empty descriptor used; if only one is
                // present, the lookup still runs with the other left empty.
                if (variable_name == "" && device_name == "")
                {
                    variableDescriptor = VariableDescriptor.Empty;
                }
                else
                {
                    variableDescriptor = connectionsContainer.FindVariable(device_name, variable_name);
                    // When the container has no match, a new descriptor is requested from it with
                    // the saved device and variable names, so the item is bound to a descriptor in
                    // every case.
                    if (variableDescriptor == VariableDescriptor.Empty)
                    {
                        variableDescriptor = connectionsContainer.CreateVariable(device_name, variable_name, false);
                    }
                }

                GALDAVELMenuVariableAccessor v_ac = new GALDAVELMenuVariableAccessor(
                    variableSelectorDialog,
                    connectionsContainer,
                    variableDescriptor);

                // Assigned through the property rather than the field so that the refresh hook of
                // updatable items runs.
                bmi.Variable = v_ac;
            }
        }

        /// <summary>
        /// Returns -1 for GALDAVEL, 8 for HT100 and HT101, and Int32.MaxValue for any other kind,
        /// so callers must treat -1 as unlimited, as the two state-string builders do.
        /// </summary>
        protected static int GetMaxStates(PersistenceManipulation.MenuKind menuKind)
        {
            switch (menuKind)
            {
                case PersistenceManipulation.MenuKind.mkGALDAVEL:
                    return GALDAVELMenuItem.MAX_GALDAVEL_STATES;
                case PersistenceManipulation.MenuKind.mkHT100:
                    return GALDAVELMenuItem.MAX_HT100_STATES;
                case PersistenceManipulation.MenuKind.mkHT101:
                    return GALDAVELMenuItem.MAX_HT101_STATES;
                default:
                    return GALDAVELMenuItem.MAX_HT101_MENU_ITEMS_COUNT;
            }
        }
    }

    /// <summary>
    /// Menu item that shows a fixed line of text and has no bound variable.
    /// </summary>
    public class GALDAVELMenuText : GALDAVELMenuItem
    {
        #region class public members

        private string m_text;

        #endregion

        #region class public properties
        public override string Name
        {
            get { return "Static Text"; } 
        }

        public string Text
        {
            get { return m_text; }
            set 
            {
                // The length check only warns: the message box appears, but the value is stored
                // anyway, including when LoadFromXML assigns it. Example: in a GALDAVEL menu a
                // 17-character string triggers the warning (limit 16) and is still kept.
                if (value.Length > (GALDAVELMenuItem.GetMaxFormattingStringLength(EditedMenuKind)))
                    MessageBox.Show(string.Format("Text should not be longer than {0} characters!", GALDAVELMenuItem.GetMaxFormattingStringLength(EditedMenuKind)),
                        MainForm.APPLICATION_NAME,
                         MessageBoxButtons.OK,
                         MessageBoxIcon.Asterisk);

                m_text = value; 
            }
        }

        #endregion

        #region class init (construction, d-tor etc.)
        public GALDAVELMenuText(PersistenceManipulation.MenuKind menuKind) : this("text item", menuKind) { }

        public GALDAVELMenuText(string text, PersistenceManipulation.MenuKind menuKind)
            : base(menuKind)
        {
            m_text = text;
        }
        #endregion

        #region MenuGraphEditor methods
        public override MenuItemType GetItemType()
        {
            return MenuItemType.StaticText;
        }

        /// <summary>
        /// For StateIndicator Handle v 1.4
        /// </summary>
        /// <param name="itemLevel">Item level in tree that was used when constructing state subitems.</param>
        /// <returns>Nodetree HT100 menu definition item string.</returns>
        public override string GetHT100MenuDefinitionString(int itemLevel, int subitemsCount)
        {
            // Example: level 2 with no subitems and text "Hello" gives "2,0,staticText,Hello"; the
            // text is inserted as it stands.
            return string.Format("{0},{1},{2},{3}", itemLevel, subitemsCount, "staticText", this.Text);
        }

        public override int GetHT101MenuDefinitionItemSize(ref int osHeapSize)
        {
            int sizeInBytes = 0;
            osHeapSize = 0;

            // The estimate grows by one byte per character. Example: "Hello" gives 48 + 5 = 53
            // application heap bytes and no OS heap, replacing the base table's flat 48.
            sizeInBytes = 48 + (m_text.Length);

            return sizeInBytes;
        }
        #endregion

        #region IMenuSerializable methods

        public override void SaveToXML(XmlWriter writer, PersistenceManipulation.FormatingStringType formating_type)
        {
            // The mType attribute is written before the child element, so it lands on the element
            // the caller has opened. The text passes through UnicodeConversion.ReplaceUnicodeChars
            // with the format type and menu kind.
            writer.WriteAttributeString("mType", XmlSchemaExtentions.ESGHMI_NS, "staticText");
            writer.WriteElementString("text", UnicodeConversion.ReplaceUnicodeChars(m_text, formating_type, EditedMenuKind));
        }

        public static GALDAVELMenuItem LoadFromXML(XmlNode xmlnode, PersistenceManipulation.MenuKind menuKind)
        {
            // Starts from the defaults, so a missing "text" child leaves "text item". Unknown
            // children are ignored, and assigning through Text can raise the length warning during
            // loading.
            GALDAVELMenuText bmText = new GALDAVELMenuText(menuKind);

            foreach (XmlNode node in xmlnode.ChildNodes)
            {
                switch (node.LocalName)
                {
                    case "text":
                        bmText.Text = node.InnerText;
                        break;
                }
            }

            return bmText;
        }

        #endregion

        #region ICloneable Members

        public override GALDAVELMenuItem Clone()
        {
            // Copies the text and the menu kind into a new independent item.
            return new GALDAVELMenuText(m_text, this.EditedMenuKind);
        }

        #endregion

        #region IStringOutputFormat Members

        public override string ToString()
        {
            return m_text;
        }

        #endregion

        #region IGenerateMenuGraphPreview Members

        public override string GeneratePreview()
        {
            return m_text;
         }

        #endregion
    }

    /// <summary>
    /// Menu item that asks for a four-character PIN and holds a prompt text and a timeout value.
    /// </summary>
    public class GALDAVELMenuLogin : GALDAVELMenuItem
    {
        #region class public members

        private string m_text;
        private string m_pass;
        private int m_timeout;

        #endregion

        #region class public properties
        public override string Name
        {
            get { return "Login"; }
        }

        public int TimeOut
        {
            get { return m_timeout; }
            set { m_timeout = value; }
        }

        public string Password
        {
            get { return m_pass; }
            set
            {
                // The PIN must be exactly four characters; for GALDAVEL any characters pass, for
                // other kinds int.TryParse must succeed. A rejected value throws and leaves the
                // old PIN in place. Example: "12a4" is accepted for GALDAVEL but throws for HT100,
                // and "123" throws for every kind.
                if (value.Length == 4)
                {
                    int dummy;
                    if ((this.EditedMenuKind == PersistenceManipulation.MenuKind.mkGALDAVEL)
                        || int.TryParse(value, out dummy))
                        m_pass = value;
                    else
                    {
                        throw new Exception("Password must be numbers only.");
                    }
                }
                else
                    throw new Exception("Password must have 4 characters.");
            }
        }

        public string Text
        {
            get { return m_text; }
            set 
            {
                // Same warning-only length check as the static text item: over-long text is still
                // stored.
                if (value.Length > GALDAVELMenuItem.GetMaxFormattingStringLength(this.EditedMenuKind))
                    MessageBox.Show(
                        string.Format("Text should not be longer than {0} characters!", GALDAVELMenuItem.GetMaxFormattingStringLength(this.EditedMenuKind)),
                        MainForm.APPLICATION_NAME,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Asterisk
                        );
                m_text = value;
            }
        }

        #endregion

        #region class init (construction, d-tor etc.)

        /// <summary>
        /// Defaults are prompt "password", PIN "0000" and timeout 10. The constructor stores the
        /// PIN directly, so it skips the Password setter's validation.
        /// </summary>
        public GALDAVELMenuLogin(PersistenceManipulation.MenuKind menuKind) : this("password", "0000", 10, menuKind) { }

        public GALDAVELMenuLogin(string text, string pass, int timeout, PersistenceManipulation.MenuKind menuKind)
            : base(menuKind)
        {
            m_text = text;
            m_pass = pass;
            m_timeout = timeout;
        }

        #endregion

        #region MenuGraphEditor methods

        public override MenuItemType GetItemType()
        {
            return MenuItemType.Login;
        }

        /// <summary>
        /// For StateIndicator Handle v 1.4
        /// </summary>
        /// <param name="itemLevel">Item level in tree that was used when constructing state subitems.</param>
        /// <returns>Nodetree HT100 menu definition item string.</returns>
        public override string GetHT100MenuDefinitionString(int itemLevel, int subitemsCount)
        {
            // Fields appear in the order PIN, timeout, text. Example: the defaults at level 1 with
            // no subitems give "1,0,login,0000,10,password".
            return string.Format("{0},{1},{2},{3},{4},{5}", itemLevel, subitemsCount, "login", Password, TimeOut, Text);
        }

        public override int GetHT101MenuDefinitionItemSize(ref int osHeapSize)
        {
            int sizeInBytes = 0;
            osHeapSize = 0;

            // Example with the defaults: 88 + 8 + 4 = 100 application heap bytes and no OS heap.
            sizeInBytes = 88 + (m_text.Length + m_pass.Length);

            return sizeInBytes;
        }
        #endregion

        #region IMenuSerializable methods

        public override void SaveToXML(XmlWriter writer, PersistenceManipulation.FormatingStringType formating_type)
        {
            writer.WriteAttributeString("mType", XmlSchemaExtentions.ESGHMI_NS, "login");
            writer.WriteElementString("text", UnicodeConversion.ReplaceUnicodeChars(m_text, formating_type, EditedMenuKind));
            // The PIN is written as plain element text without conversion, while the timeout uses
            // the culture-invariant XmlConvert format that LoadFromXML parses back.
            writer.WriteElementString("pin", m_pass);
            writer.WriteElementString("timeout", XmlConvert.ToString(m_timeout));
        }

        public static GALDAVELMenuItem LoadFromXML(XmlNode xmlnode, PersistenceManipulation.MenuKind menuKind)
        {
            // Loading goes through the setters, so a pin element that fails validation throws from
            // here, and a non-integer timeout makes XmlConvert.ToInt32 throw. Missing elements
            // keep the constructor defaults.
            GALDAVELMenuLogin bmText = new GALDAVELMenuLogin(menuKind);

            foreach (XmlNode node in xmlnode.ChildNodes)
            {
                switch (node.LocalName)
                {
                    case "text":
                        bmText.Text = node.InnerText;
                        break;
                    case "pin":
                        bmText.Password = node.InnerText;
                        break;
                    case "timeout":
                        bmText.TimeOut = XmlConvert.ToInt32(node.InnerText);
                        break;
                }
            }

            return bmText;
        }


        #endregion

        #region ICloneable Members

        public override GALDAVELMenuItem Clone()
        {
            // Copies all three fields and the kind through the constructor, so the copied PIN is
            // not revalidated.
            return new GALDAVELMenuLogin(m_text, m_pass, m_timeout, this.EditedMenuKind);
        }

        #endregion

        #region IStringOutputFormat Members

        public override string ToString()
        {
            // Returns only the prompt text; the PIN never appears in the item's string form or in
            // its preview.
            return m_text;
        }

        #endregion

        #region IGenerateMenuGraphPreview Members

        public override string GeneratePreview()
        {
            return m_text;
        }

        #endregion
    }
}
