using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace RALROVO.Core.Utility
{
    /// <summary>
    /// Base of view models and model objects that announce their property changes: DoPropertyChange
    /// stores a new value and raises PropertyChanged only when the value differs.
    /// </summary>
    [Serializable]
    public abstract class PropertyChangedNotifierBase : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Sets the field and raises the change; false when the value was already equal.</summary>
        protected bool DoPropertyChange<T>(ref T field, string propertyName, T value)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            OnPropertyChanged(propertyName);
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
