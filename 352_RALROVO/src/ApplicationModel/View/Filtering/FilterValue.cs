using RALROVO.Controls.Wpf;
using RALROVO.Core.Utility;

namespace RALROVO.ApplicationModel.View.Filtering
{
    /// <summary>A filter value of any type, as the filter helpers clear it.</summary>
    public interface IFilterValue
    {
        void Clear();
    }

    /// <summary>
    /// The value a value filter compares with, as the user entered it; a change raises "Value".
    /// </summary>
    public class FilterValue<T> : PropertyChangedNotifierBase, IFilterValue
    {
        /// <summary>Drops the entered value (the filter stops filtering).</summary>
        public void Clear()
        {
            Value = default(UIValue<T>);
        }

        private UIValue<T> m_Value;

        public UIValue<T> Value
        {
            get { return m_Value; }
            set { DoPropertyChange(ref m_Value, "Value", value); }
        }

        /// <summary>Drops the entered value.</summary>
        protected virtual void DiscardChanges()
        {
            Value = default(UIValue<T>);
        }
    }
}
