/*
 * Wraps one child filter behind an on/off switch: while the switch is off every target passes, and
 * once it is on the decision falls through to the child via the base class.
 */
namespace RALROVO.ApplicationModel.View.Filtering
{
    public class ActivableFilter : ChildFilterBase
    {
        #region FilterActive

        private bool m_FilterActive;

        /// <summary>
        /// По умолчанию - неактивен
        /// </summary>
        public bool FilterActive
        {
            get { return m_FilterActive; }
            set { DoPropertyChange(ref m_FilterActive, "FilterActive", value); }
        }

        #endregion FilterActive

        public ActivableFilter()
            : this(null)
        { }

        public ActivableFilter(FilterBase child)
            : base(child)
        {
            m_Name = "ACTIVABLE";
        }

        public override bool Filter(object target)
        {
            // An inactive filter accepts everything, so the child is never consulted.
            if (!FilterActive) return true;
            return base.Filter(target);
        }

    }
}
