/*
 * Wraps a string-to-string dictionary so that setting or removing an entry raises PropertyChanged
 * with the key as the property name, which lets listeners watch single attributes. Reads, lookups
 * and enumeration go straight to the dictionary and raise nothing.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace RALROVO.Diagrams.Graphs
{
    public class CustomAttributesWrapper : IEnumerable<KeyValuePair<string, string>>, INotifyPropertyChanged
    {
        private Dictionary<string, string> m_Dictionary;

        // the index lookup just returns the value in the dictionnary, but if we set, notify that the property changed for this key
        public string this[string index]
        {
            // Throws KeyNotFoundException for an absent key, so check ContainsKey first.
            get { return m_Dictionary[index]; }
            set { m_Dictionary[index] = value; OnPropertyChanged(index); }
        }


        public CustomAttributesWrapper()
        {
            m_Dictionary = new Dictionary<string, string>();
        }

        public bool ContainsKey(string key)
        {
            return m_Dictionary.ContainsKey(key);
        }

        public void RemoveKey(string key)
        {
            m_Dictionary.Remove(key);
            // This is raised even when the key was absent and nothing was removed.
            OnPropertyChanged(key);
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return (IEnumerator<KeyValuePair<string, string>>)m_Dictionary.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return (System.Collections.IEnumerator)m_Dictionary.GetEnumerator();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {

            // Copying the handler to a local keeps the null check and the call on the same
            // delegate, even if a subscriber detaches in between.
            var handler = PropertyChanged;
            if (null != handler)
            {
                handler(this,
                    new PropertyChangedEventArgs(propertyName)
                    );
            }
        }
    }
}
