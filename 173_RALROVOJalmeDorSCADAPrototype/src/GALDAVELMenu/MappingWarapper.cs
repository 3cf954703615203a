/*
 * Holds an integer value paired with a text label, both readable and writable through properties;
 * the parameterless constructor gives value 0 with the label "new state".
 */
using RALROVO.JalmeDor.SCADA.Prototype.GALDAVELMenu;

namespace RALROVO.JalmeDor.SCADA.Prototype.GALDAVELMenu
{
    class MappingWarapper
    {
        private int m_val;
        public int Value
        {
            get { return m_val; }
            set { m_val = value; }
        }

        private string m_map;
        public string Label
        {
            get { return m_map; }
            set { m_map = value; }
        }



        public MappingWarapper(int val, string map)
        {
            m_val = val;
            m_map = map;
        }
        public MappingWarapper()
            : this(0, "new state")
        { }
    }
}
