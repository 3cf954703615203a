using RALROVO.Controls.Wpf;
using RALROVO.Core.Utility;

namespace RALROVO.ApplicationModel.View.Filtering
{
    /// <summary>
    /// The value a value filter compares with, as the user entered it; a change raises "Value".
    /// </summary>
    public class FilterValue<T> : PropertyChangedNotifierBase
    {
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
