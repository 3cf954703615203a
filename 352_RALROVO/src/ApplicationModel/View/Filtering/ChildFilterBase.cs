/*
 * Base for filters that delegate to a single child filter: it re-raises the child's
 * property-change notifications as its own and builds FullName as a chain of names joined by
 * underscores.
 */
using System.ComponentModel;

namespace RALROVO.ApplicationModel.View.Filtering
{
    public abstract class ChildFilterBase : FilterBase
    {
        public override string FullName
        {
            get
            {
                // For example, Name "ACTIVABLE" over a child whose FullName is "AND" gives
                // "ACTIVABLE_AND".
                if (m_Child != null)
                    return Name + "_" + m_Child.FullName;
                return Name;
            }
        }

        /// <summary>
        /// Дочерний фильтр, осуществляющий фильтрацию
        /// </summary>
        public FilterBase Child
        {
            get { return m_Child; }
            set
            {
                // Unhook from the old child before replacing it, so changes on the old child no
                // longer bubble up here.
                if (m_Child != null)
                    m_Child.PropertyChanged -= m_Child_PropertyChanged;
                DoPropertyChange(ref m_Child, "Child", value);
                // FullName depends on the child, so it is announced separately from Child.
                RaisePropertyChanged("FullName");
                if (m_Child != null)
                    m_Child.PropertyChanged += m_Child_PropertyChanged;
            }
        }
        private FilterBase m_Child;

        void m_Child_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnChildFilterPropertyChanged(sender, e);
            RaisePropertyChanged(e.PropertyName);
        }

        protected virtual void OnChildFilterPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        public ChildFilterBase(FilterBase child)
        {
            m_Name = "[CHILDFILTERBASE]";
            Child = child;
        }

        public override bool Filter(object target)
        {
            // A missing child accepts every target.
            return Child == null || Child.Filter(target);
        }
    }
}
