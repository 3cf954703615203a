using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;

namespace RALROVO.Core.Utility
{
    /// <summary>
    /// Base of view models and model objects that announce their property changes: DoPropertyChange
    /// stores a new value and raises PropertyChanged only when the value differs; a setter that
    /// stores the field itself may announce the coming change with RaisePropertyChanging.
    /// </summary>
    [Serializable]
    public abstract class PropertyChangedNotifierBase : INotifyPropertyChanged, INotifyPropertyChanging
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        [field: NonSerialized]
        public event PropertyChangingEventHandler PropertyChanging;

        /// <summary>Whether a new value differs from the old one (the test DoPropertyChange makes; 424's template editors' setters ask it).</summary>
        public static bool IsChange<T>(T oldValue, T newValue)
        {
            return !EqualityComparer<T>.Default.Equals(oldValue, newValue);
        }

        /// <summary>Sets the field and raises the change; false when the value was already equal.</summary>
        protected bool DoPropertyChange<T>(ref T field, string propertyName, T value)
        {
            if (!IsChange(field, value))
                return false;
            RaisePropertyChanging(propertyName);
            field = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// As DoPropertyChange, the value first and the property by default the calling one (the
        /// name the IDE modules' setters use: ChangeProperty(ref m_Field, value)).
        /// </summary>
        protected bool ChangeProperty<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            return DoPropertyChange(ref field, propertyName, value);
        }

        /// <summary>
        /// As ChangeProperty, under this name (371's state models: DoPropertyChange(ref m_Field, value)). The
        /// unused last parameter keeps a call with three arguments of a string property on the form above.
        /// </summary>
        protected bool DoPropertyChange<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null, bool callerNamed = true)
        {
            return DoPropertyChange(ref field, propertyName, value);
        }

        /// <summary>ChangeProperty with the property named by an expression (371's licence features: () =&gt; Property).</summary>
        protected bool ChangeProperty<T>(ref T field, T value, Expression<Func<T>> property)
        {
            return DoPropertyChange(ref field, property, value);
        }

        /// <summary>As above, the property named by the expression (() =&gt; Property).</summary>
        protected bool DoPropertyChange<T>(ref T field, Expression<Func<T>> property, T value)
        {
            return DoPropertyChange(ref field, ((MemberExpression)property.Body).Member.Name, value);
        }

        /// <summary>Tells PropertyChanging listeners (undo recording) that the property is about to change.</summary>
        protected void RaisePropertyChanging(string propertyName)
        {
            OnPropertyChanging(propertyName);
        }

        /// <summary>Raises PropertyChanging; derived classes act before a change (the processor/parser editor dialogs of 424/315 override it).</summary>
        protected virtual void OnPropertyChanging(string propertyName)
        {
            var handler = PropertyChanging;
            if (handler != null)
                handler(this, new PropertyChangingEventArgs(propertyName));
        }

        /// <summary>Raises the change of the property named by the expression (() =&gt; Property).</summary>
        protected void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            RaisePropertyChanged(((MemberExpression)property.Body).Member.Name);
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
