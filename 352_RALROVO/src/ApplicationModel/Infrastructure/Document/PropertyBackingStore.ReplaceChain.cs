using System.Collections.Generic;
using System.Linq;

namespace RALROVO.ApplicationModel.Infrastructure.Document
{
    public partial class PropertyBackingStore
    {
        /// <summary>
        /// Drops the dictionaries above <paramref name="offset"/> and stacks the tail on top; the
        /// dropped ones are kept in m_PrevDictionaries while DictionariesChanged runs, so their
        /// keys are refreshed too.
        /// </summary>
        private void _ReplaceChain(int offset, IEnumerable<PropertyDictionary> tail)
        {
            var newTail = tail.ToArray();
            // inside a transaction the dropped dictionaries are gathered until it ends (CreateTransaction)
            if (!IsInTransaction)
                m_PrevDictionaries.Clear();
            while (m_Dictionaries.Count > offset)
            {
                var last = m_Dictionaries.Count - 1;
                m_PrevDictionaries.Add(m_Dictionaries[last]);
                m_Dictionaries.RemoveAt(last);
            }
            foreach (var dict in newTail)
                m_Dictionaries.Add(dict);

            if (IsInTransaction)
            {
                m_DictionariesChangedHeld |= m_PrevDictionaries.Count > 0 || newTail.Length > 0;
                return;
            }
            if (m_PrevDictionaries.Count > 0 || newTail.Length > 0)
                DictionariesChanged?.Invoke();
            m_PrevDictionaries.Clear();
        }
    }
}
