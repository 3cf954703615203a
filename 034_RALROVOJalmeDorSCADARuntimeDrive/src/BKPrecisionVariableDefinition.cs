/*
 * Holds the fixed catalogue of device variables the editor offers, each entry pairing a display
 * category and description with a command number, a byte offset into that command's data, a data
 * type, an access kind and, for write commands, the value to send. AggregateCategories groups the
 * static table by category so a user interface can list categories and then their entries, and
 * ToString makes each entry show its description in such lists.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BKPrecision.Editor
{
    class BKPrecisionVariableItem
    {
        /// <summary>
        /// Arguments run category, description, access kind, command number, offset, data type,
        /// command-only value, which differs from the order the properties are assigned; keep to it
        /// when adding rows.
        /// </summary>
        public BKPrecisionVariableItem(string commandCategory, string commandDescription, CommunicationType communicationType, int commandNo, int dataOffset, DataType dataType, int commandOnlyValue)
        {
            this.CommandCategory = commandCategory;
            this.CommandDescription = commandDescription;
            this.CommandNo = commandNo;
            this.DataOffset = dataOffset;
            this.DataType = dataType;
            this.CommandOnlyValue = commandOnlyValue;
            this.CommunicationType = communicationType;
        }

        string m_CommandCategory;
        public string CommandCategory
        {
            get { return m_CommandCategory; }
            set { m_CommandCategory = value; }
        }

        string m_CommandDescription;
        public string CommandDescription
        {
            get { return m_CommandDescription; }
            set { m_CommandDescription = value; }
        }

        /// <summary>
        /// The table uses W, RW, R and INTERNAL; only the W rows use DataType.Enum.
        /// </summary>
        CommunicationType m_CommunicationType;
        public CommunicationType CommunicationType
        {
            get { return m_CommunicationType; }
            set { m_CommunicationType = value; }
        }

        int m_CommandNo;
        public int CommandNo
        {
            get { return m_CommandNo; }
            set { m_CommandNo = value; }
        }

        /// <summary>
        /// Byte position of the field within its command's data; VarItems shows how consecutive
        /// offsets follow from field sizes.
        /// </summary>
        int m_DataOffset;
        public int DataOffset
        {
            get { return m_DataOffset; }
            set { m_DataOffset = value; }
        }

        DataType m_DataType;
        public DataType DataType
        {
            get { return m_DataType; }
            set { m_DataType = value; }
        }

        /// <summary>
        /// Non-zero only in W rows, where ON and OFF share command number and offset and differ by
        /// this value alone, e.g. 0x21 with 1 for Load ON and 0 for Load OFF.
        /// </summary>
        int m_CommandOnlyValue;
        public int CommandOnlyValue
        {
            get { return m_CommandOnlyValue; }
            set { m_CommandOnlyValue = value; }
        }
        /// <summary>
        /// Controls that display items through ToString show the description rather than the type
        /// name.
        /// </summary>
        public override string ToString()
        {
            return this.CommandDescription;
        }
    }

    class BKPrecisionVariableDefinition
    {
        /// <summary>
        /// Rows sharing one command number describe consecutive fields of that command's data, and
        /// each offset is the previous offset plus the previous field's size. For 0x32, A current
        /// at 3 is Integer32 (4 bytes), so A time starts at 7; A time is Integer16 (2 bytes), so B
        /// current starts at 9, then B time at 13 and the Integer8 at 15. In every command group
        /// the first field sits at offset 3.
        /// </summary>
        public static BKPrecisionVariableItem[] VarItems = new BKPrecisionVariableItem[]
            {
                new BKPrecisionVariableItem("Commands (Rising edge)", "REMOTE operation ON", CommunicationType.W, 0x20, 3, DataType.Enum, 1),
                new BKPrecisionVariableItem("Commands (Rising edge)", "REMOTE operation OFF (front panel only)", CommunicationType.W, 0x20, 3, DataType.Enum, 0),
                new BKPrecisionVariableItem("Commands (Rising edge)", "LOCAL control ON (key on front panel)", CommunicationType.W, 0x55, 3, DataType.Enum, 1),
                new BKPrecisionVariableItem("Commands (Rising edge)", "LOCAL control OFF (key on front panel)", CommunicationType.W, 0x55, 3, DataType.Enum, 0),
                new BKPrecisionVariableItem("Commands (Rising edge)", "Load ON", CommunicationType.W, 0x21, 3, DataType.Enum, 1),
                new BKPrecisionVariableItem("Commands (Rising edge)", "Load OFF", CommunicationType.W, 0x21, 3, DataType.Enum, 0),
                new BKPrecisionVariableItem("Limits", "Voltage MAX [mV]", CommunicationType.RW, 0x22, 3, DataType.Integer32, 0),
                new BKPrecisionVariableItem("Limits", "Current MAX [0.1 mA]", CommunicationType.RW, 0x24, 3, DataType.Integer32, 0),
                new BKPrecisionVariableItem("Limits", "Power MAX [mW]", CommunicationType.RW, 0x26, 3, DataType.Integer32, 0),
                new BKPrecisionVariableItem("Operation mode", "Mode selection CC=0; CV=1; CW = 2; CR = 3", CommunicationType.RW, 0x28, 3, DataType.Integer8, 0),
                new BKPrecisionVariableItem("Operation mode", "CC - current [0.1mA]", CommunicationType.RW, 0x2A, 3, DataType.Integer32, 0),
                new BKPrecisionVariableItem("Operation mode", "CV - voltage [mV]", CommunicationType.RW, 0x2C, 3, DataType.Integer32, 0),
                new BKPrecisionVariableItem("Operation mode", "CW - power [mW]", CommunicationType.RW, 0x2E, 3, DataType.Integer32, 0),
                new BKPrecisionVariableItem("Operation mode", "CR - resistance [1mOhm]", CommunicationType.RW, 0x30, 3, DataType.Integer32, 0),

                new BKPrecisionVariableItem("Transient parameters CC", "A current [0.1 mA]", CommunicationType.R, 0x32, 3, DataType.Integer32, 0),
                new BKPrecisionVariableItem("Transient parameters CC", "A time [0.1 ms]", CommunicationType.R, 0x32, 7, DataType.Integer16, 0),
                new BKPrecisionVariableItem("Transient parameters CC", "B current [0.1 mA]", CommunicationType.R, 0x32, 9, DataType.Integer32, 0),
                new BKPrecisionVariableItem("Transient parameters CC", "B time [0.1 ms]", CommunicationType.R, 0x32, 13, DataType.Integer16, 0),
                new BKPrecisionVariableItem("Transient parameters CC", "Operation CONTINUOUS=1; PULSE=1; TOGGLED=2", CommunicationType.R, 0x32, 15, DataType.Integer8, 0),
                new BKPrecisionVariableItem("Transient parameters CV", "A voltage [mV]", CommunicationType.R, 0x34, 3, DataType.Integer32, 0),
                new BKPrecisionVariableItem("Transient parameters CV", "A time [0.1 ms]", CommunicationType.R, 0x34, 7, DataType.Integer16, 0),
                new BKPrecisionVariableItem("Transient parameters CV", "B voltage [mV]", CommunicationType.R, 0x34, 9, DataType.Integer32, 0),
                new BKPrecisionVariableItem("Transient parameters CV", "B time [0.1 ms]", CommunicationType.R, 0x34, 13, DataType.Integer16, 0),
                new BKPrecisionVariableItem("Transient parameters CV", "Operation CONTINUOUS=1; PULSE=1; TOGGLED=2", CommunicationType.R, 0x34, 15, DataType.Integer8, 0),
                new BKPrecisionVariableItem("Transient parameters CW", "A power [mW]", CommunicationType.R, 0x36, 3, DataType.Integer32, 0),
                new BKPrecisionVariableItem("Transient parameters CW", "A time [0.1 ms]", CommunicationType.R, 0x36, 7, DataType.Integer16, 0),
                new BKPrecisionVariableItem("Transient parameters CW", "B power [mW]", CommunicationType.R, 0x36, 9, DataType.Integer32, 0),
                new BKPrecisionVariableItem("Transient parameters CW", "B time [0.1 ms]", CommunicationType.R, 0x36, 13, DataType.Integer16, 0),
                new BKPrecisionVariableItem("Transient parameters CW", "Operation CONTINUOUS=1; PULSE=1; TOGGLED=2", CommunicationType.R, 0x36, 15, DataType.Integer8, 0),
                new BKPrecisionVariableItem("Transient parameters CR", "A resistance [mOhm]", CommunicationType.R, 0x38, 3, DataType.Integer32, 0),
                new BKPrecisionVariableItem("Transient parameters CR", "A time [0.1 ms]", CommunicationType.R, 0x38, 7, DataType.Integer16, 0),
                new BKPrecisionVariableItem("Transient parameters CR", "B resistance [mOhm]", CommunicationType.R, 0x38, 9, DataType.Integer32, 0),
                new BKPrecisionVariableItem("Transient parameters CR", "B time [0.1 ms]", CommunicationType.R, 0x38, 13, DataType.Integer16, 0),
                new BKPrecisionVariableItem("Transient parameters CR", "Operation CONTINUOUS=1; PULSE=1; TOGGLED=2", CommunicationType.R, 0x38, 15, DataType.Integer8, 0),


                new BKPrecisionVariableItem("Display values", "Voltage [mV]", CommunicationType.INTERNAL, 0x5F, 3, DataType.Integer32, 0),
                new BKPrecisionVariableItem("Display values", "Current [0.1 mA]", CommunicationType.INTERNAL, 0x5F, 7, DataType.Integer32, 0),
                new BKPrecisionVariableItem("Display values", "Power [1 mW]", CommunicationType.INTERNAL, 0x5F, 11, DataType.Integer32, 0),
                new BKPrecisionVariableItem("Display values", "Operation state", CommunicationType.INTERNAL, 0x5F, 15, DataType.Integer8, 0),
                new BKPrecisionVariableItem("Display values", "Demand state", CommunicationType.INTERNAL, 0x5F, 16, DataType.Integer16, 0),
                new BKPrecisionVariableItem("Battery testing", "Minimum voltage [mV]", CommunicationType.RW, 0x4E, 3, DataType.Integer32, 0),
                new BKPrecisionVariableItem("Status", "Commad status byte", CommunicationType.RW, 0x12, 3, DataType.Integer8, 0)
            };

        /// <summary>
        /// Walks VarItems once in order, creating a list the first time a category string is seen
        /// and appending to it afterwards, so each list keeps table order. Categories must match
        /// exactly under the default case-sensitive string comparison. The current table yields 10
        /// keys, e.g. "Commands (Rising edge)" with 6 rows and each "Transient parameters" group
        /// with 5. A new dictionary is built on every call, but its lists hold the shared row
        /// objects.
        /// </summary>
        public static Dictionary<string, List<BKPrecisionVariableItem>> AggregateCategories()
        {
            Dictionary<string, List<BKPrecisionVariableItem>> result = new Dictionary<string, List<BKPrecisionVariableItem>>();
            for (int i = 0; i < VarItems.Length; i++)
            {
                List<BKPrecisionVariableItem> cat_items;
                // TryGetValue both tests and fetches, so an existing category's list is reused
                // instead of being replaced.
                if (!result.TryGetValue(VarItems[i].CommandCategory, out cat_items))
                {
                    cat_items = new List<BKPrecisionVariableItem>();
                    result.Add(VarItems[i].CommandCategory, cat_items);
                }
                cat_items.Add(VarItems[i]);
            }
            return result;
        }
    }
}
