using System;
using RALROVO.ApplicationModel;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    /// <summary>
    /// Provides a view for check items.
    /// </summary>
    public class CheckView : ViewModelBase
    {
        /// <summary>
        /// IsChecked has no backing field; the getter always asks this delegate, so the box
        /// reflects whatever state it reads.
        /// </summary>
        private Func<Boolean> m_GetValue;

        private Action<Boolean> m_SetValue;

        /// <summary>
        /// Gets or sets a value indicating whether the check box is checked or not.
        /// </summary>
        public Boolean IsChecked
        {
            get => m_GetValue();
            set
            {
                // The notification is raised after the setter runs, so bindings re-read the value
                // through the getter.
                m_SetValue(value);
                RaisePropertyChanged(nameof(IsChecked));
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CheckView"/> class.
        /// </summary>
        /// <param name="getValue">The <see cref="System.Func{T1}"/> to get the custom value of the check box.</param>
        /// <param name="setValue">The <see cref="Action{T}"/> to set the custom value of the check box.</param>
        public CheckView(Func<Boolean> getValue, Action<Boolean> setValue)
        {
            m_GetValue = getValue;
            m_SetValue = setValue;
        }

        /// <summary>
        /// Raises property changed for <see cref="CheckView.IsChecked"/>.
        /// </summary>
        public void Refresh()
        {
            // Call this when the underlying state changes outside IsChecked, since the view cannot
            // detect such changes itself.
            RaisePropertyChanged(nameof(IsChecked));
        }
    }
}
