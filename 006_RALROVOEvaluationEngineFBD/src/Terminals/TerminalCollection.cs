/*
 * Keeps each terminal twice: in a synchronized Hashtable keyed by name for lookup, and in an
 * ArrayList that keeps the order they were added. AddTerminal stamps each terminal's TerminalOrder
 * with its position in that list.
 */
using System.Collections;

namespace RALROVO.EvaluationEngine.FBD.Terminals
{
    public class TerminalCollection : IEnumerable
    {
        private ArrayList m_terminals_list;
        private Hashtable m_terminals;

        /// <summary>
        /// Locks only the Hashtable; the ArrayList returned by TerminalsList is not covered by it.
        /// </summary>
        public object SyncRoot
        {
            get { return m_terminals.SyncRoot; }
        }

        public ArrayList TerminalsList
        {
            get { return m_terminals_list; }
        }

        public int TerminalsListLength
        {
            get { return m_terminals_list.Count; }
        }

        public int Count
        {
            get { return m_terminals.Count; }
        }

        public Terminal this[string name]
        {
            // A missing name gives null, because the Hashtable returns null for an absent key.
            get { return m_terminals[name] as Terminal; }
        }

        public TerminalCollection()
        {
            m_terminals = Hashtable.Synchronized(new Hashtable());
            m_terminals_list = new ArrayList();
        }

        public void AddTerminal(Terminal terminal)
        {
            // The position before insertion, so the third terminal added gets 2. A duplicate name
            // throws from Hashtable.Add after this line has run but before the list changes.
            terminal.TerminalOrder = m_terminals_list.Count;
            m_terminals.Add(terminal.Name, terminal);
            m_terminals_list.Add(terminal);
        }

        public void RemoveTerminal(string terminal_name)
        {
            var terminal = m_terminals[terminal_name] as Terminal;
            if (terminal != null)
            {
                m_terminals.Remove(terminal_name);
                // The remaining terminals keep their TerminalOrder values; nothing is renumbered.
                m_terminals_list.Remove(terminal);
            }
        }

        public IEnumerator GetEnumerator()
        {
            // Enumerates the Hashtable, so items come out as DictionaryEntry pairs in hash order,
            // not in the order they were added.
            return m_terminals.GetEnumerator();
        }
    }
}
