/*
 * A view model for a nullable check box whose state lives elsewhere: IsChecked reads and writes
 * through the delegates passed to the constructor. Name and IsEnabled hold their own values and
 * notify through DoPropertyChange.
 */
using System;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class ThreeStateCheckView : ApplicationModel.ViewModelBase
    {
        private string m_Name;
        private bool m_IsEnabled;
        private Func<bool?> m_GetValue;
        private Action<bool?> m_SetValue;

        public string Name { get => m_Name; set => DoPropertyChange(ref m_Name, nameof(Name), value); }

        public bool IsEnabled { get => m_IsEnabled; set => DoPropertyChange(ref m_IsEnabled, nameof(IsEnabled), value); }

        public bool? IsChecked
        {
            get => m_GetValue();
            set
            {
                // The change is raised even when the value is unchanged, so bindings re-read the
                // getter, which may not return the value just set.
                m_SetValue(value);
                RaisePropertyChanged(nameof(IsChecked));
            }
        }

        public ThreeStateCheckView(string name, Func<bool?> getValue, Action<bool?> setValue)
        {
            IsEnabled = true;
            Name = name;
            m_GetValue = getValue;
            m_SetValue = setValue;
        }

        /// <summary>
        /// Call this when the state behind getValue changed without going through the IsChecked
        /// setter.
        /// </summary>
        public void Refresh()
        {
            RaisePropertyChanged(nameof(IsChecked));
        }
    }
}
