/*
 * Holds the fixed list of numeric value ids and display labels that the Eesa editor works with.
 * EesaVariableItem stores one id and name pair, and EesaVariableDefinition exposes twelve such
 * pairs in a static array.
 */
using System;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Eesa.Editor
{
    class EesaVariableItem
    {
        private int m_ValueId;

        private string m_Name;

        /// <summary>
        /// Both values are stored as given, with no check for duplicate ids or a null name.
        /// </summary>
        public EesaVariableItem(int valueId, string name)
        {
            this.m_ValueId = valueId;
            this.m_Name = name;
        }

        public int ValueId
        {
            get { return this.m_ValueId; }
            set { this.m_ValueId = value; }
            }

        public string Name
        {
            get { return this.m_Name; }
            set { this.m_Name = value; }
        }

    }


    class EesaVariableDefinition
    {
        /// <summary>
        /// This is a public static field, and each item has setters, so any change made through it
        /// is seen by every user of the list. Entries follow the order written here, not the order
        /// of their ids, so id 80 comes first and id 70 last.
        /// </summary>
        public static EesaVariableItem[] VariableItems = {
                                            new EesaVariableItem((Int32)80, "Id number"), 
                                            new EesaVariableItem((Int32)48, "Volume [m3]"),
                                            new EesaVariableItem((Int32)49, "Flow [display unit]"),
                                            new EesaVariableItem((Int32)51, "Return temperature [°C]"),
                                            new EesaVariableItem((Int32)52, "Flow temperature [°C]"),
                                            new EesaVariableItem((Int32)53, "Temp diff. [°C]"),
                                            new EesaVariableItem((Int32)54, "Energy [display unit]"),
                                            new EesaVariableItem((Int32)57, "Op. hours [min]"),
                                            new EesaVariableItem((Int32)58, "Stop time [min]"),
                                            new EesaVariableItem((Int32)165, "Power [display unit]"),
                                            new EesaVariableItem((Int32)179, "Energy last month [GJ]"),
                                            new EesaVariableItem((Int32)70, "SW version")
                                            };

    }
}
