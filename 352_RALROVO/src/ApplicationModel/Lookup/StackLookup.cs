using System.Collections.Generic;
using System.Linq;

namespace RALROVO.ApplicationModel.Lookup
{
    /// <summary>
    /// Written from its callers (419's controller editor, 255's BACnet and 332's IEC 104
    /// server editors, 330's history editor): an editor's own lookup, made per editor and put under
    /// its composite lookup or into the UI context's. No caller sets a value on it or gives it
    /// children, so it is the plainest lookup: the values set on it (as SingleElementLookup keeps
    /// them), no children.
    /// </summary>
    public sealed class StackLookup : LookupBase
    {
        private readonly SingleElementLookup m_Values = new SingleElementLookup();

        public StackLookup()
        {
            m_Values.ItemChanged += (sender, args) => RaiseItemChanged(args.Key);
        }

        public override bool Contains(string key)
        {
            return m_Values.Contains(key);
        }

        public override int Count
        {
            get { return m_Values.Count; }
        }

        public override IEnumerable<object> this[string key]
        {
            get { return m_Values[key]; }
        }

        public override IEnumerator<IGrouping<string, object>> GetEnumerator()
        {
            return m_Values.GetEnumerator();
        }

        public override void SetValue(string key, object value)
        {
            m_Values.SetValue(key, value);
        }

        public override void AddChild(LookupBase child)
        {
            m_Values.AddChild(child);
        }

        public override void RemoveChild(LookupBase child)
        {
            m_Values.RemoveChild(child);
        }

        public override IEnumerable<string> CurrentKeySet
        {
            get { return m_Values.CurrentKeySet; }
        }
    }
}
