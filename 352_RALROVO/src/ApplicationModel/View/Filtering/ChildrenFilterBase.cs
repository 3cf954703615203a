/*
 * Combines several child filters into one filter, keeps a subscription to each non-null child and
 * passes on their property changes so that observers of this filter see them.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace RALROVO.ApplicationModel.View.Filtering
{
    /// <summary>
    /// A filter over several child filters (AND); a child's property change is raised here under
    /// the same name.
    /// </summary>
    public abstract class ChildrenFilterBase : FilterBase
    {
        private IEnumerable<FilterBase> m_Children;

        public ChildrenFilterBase(IEnumerable<FilterBase> children)
        {
            m_Name = "[CHILDRENFILTERBASE]";
            Children = children;
        }

        public override string FullName
        {
            get
            {
                if (m_Children == null)
                    return Name;
                // E.g. Name "AND" with children whose FullName is A and B gives "AND_A_B"; null
                // children are skipped and an empty list gives "AND_".
                return Name + "_" + string.Join("_", m_Children.Where(x => x != null).Select(x => x.FullName));
            }
        }

        public IEnumerable<FilterBase> Children
        {
            get { return m_Children; }
            set
            {
                // The previous children are unhooked before they are replaced. The array copy
                // keeps the same instances for this later unhook and ignores later changes to the
                // sequence that was passed in.
                if (m_Children != null)
                    foreach (var child in m_Children.Where(x => x != null))
                        child.PropertyChanged -= Child_PropertyChanged;
                m_Children = value == null ? null : value.ToArray();
                if (m_Children != null)
                    foreach (var child in m_Children.Where(x => x != null))
                        child.PropertyChanged += Child_PropertyChanged;
                RaisePropertyChanged("Children");
                RaisePropertyChanged("FullName");
            }
        }

        private void Child_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A child's FullName change arrives here as FullName, which also changes this filter's
            // FullName.
            RaisePropertyChanged(e.PropertyName);
        }
    }
}
