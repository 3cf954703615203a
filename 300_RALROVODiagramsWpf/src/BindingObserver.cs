/*
 * Watches a chosen set of dependency properties on one DependencyObject and raises Changed when
 * any of them changes. It builds a one-way MultiBinding with one child binding per watched
 * property, all sourced from Target, and sets it on a private property of its own, with itself as
 * the converter. WPF calls Convert whenever a bound source value changes, and Convert raises
 * Changed. Setting Target or adding properties clears and rebuilds the binding, which exists only
 * while a target is set and at least one property is registered.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Data;

namespace RALROVO.Diagrams.Wpf
{
    public class BindingObserver : DependencyObject, IPropertyChangedObserverNotifier, IMultiValueConverter
    {
        private MultiBinding m_TargetElementChanged = null;
        public event EventHandler Changed;
        public object Target
        {
            get { return m_Target; }
            set
            {
                // Null is accepted and detaches the observer; any other non-DependencyObject
                // throws.
                if (!(value is DependencyObject) && value != null)
                {
                    throw new ArgumentException("This type of observer can be bound only to DependencyObjects");
                }
                // Assigning the current target again skips the rebuild.
                if (value != Target)
                {
                    m_Target = value as DependencyObject;
                    // Clearing first stops the previous target from being observed before a new
                    // binding is made.
                    BindingOperations.ClearAllBindings(this);
                    if (value != null)
                    {
                        CreateBinding();
                    }
                    else
                    {
                        m_TargetElementChanged = null;
                    }
                }
            }
        }

        private DependencyObject m_Target = null;
        /// <summary>
        /// Watched properties survive target changes and are not de-duplicated, so adding a
        /// property twice adds two child bindings.
        /// </summary>
        private List<DependencyProperty> m_BindingProps = new List<DependencyProperty>();

        private void RaiseChanged()
        {
            Changed?.Invoke(this, new EventArgs());
        }
        public void AddBinding(DependencyProperty bprop)
        {
            // Without a target the list only grows and is bound later, when Target is set.
            BindingOperations.ClearAllBindings(this);
            m_BindingProps.Add(bprop);
            if (Target != null)
            {
                CreateBinding();
            }
        }
        public void AddBinding(IEnumerable<DependencyProperty> bprop)
        {
            BindingOperations.ClearAllBindings(this);
            m_BindingProps.AddRange(bprop);
            if (Target != null)
            {
                CreateBinding();
            }
        }
        /// <summary>
        /// Target is kept, so a later AddBinding binds to the same object again.
        /// </summary>
        public void ClearBinding()
        {
            BindingOperations.ClearAllBindings(this);
            m_BindingProps.Clear();
        }

        private void CreateBinding()
        {
            // With no registered properties nothing is bound and Changed never fires.
            if (m_BindingProps.Count > 0)
            {
                m_TargetElementChanged = new MultiBinding();
                m_TargetElementChanged.Converter = this;
                // One-way because ConvertBack returns null.
                m_TargetElementChanged.Mode = BindingMode.OneWay;
                m_TargetElementChanged.NotifyOnTargetUpdated = true;
                foreach (var item in m_BindingProps)
                {
                    Binding targetBinding = new Binding();
                    targetBinding.Source = Target;
                    targetBinding.Path = new PropertyPath(item);
                    m_TargetElementChanged.Bindings.Add(targetBinding);
                }
                // Binding onto this private property is what makes WPF evaluate the MultiBinding
                // and call Convert.
                BindingOperations.SetBinding(this, AdornedElementChangedProperty, m_TargetElementChanged);
            }
        }
        private static readonly DependencyProperty AdornedElementChangedProperty =
           DependencyProperty.Register("AdornedElementChanged", typeof(object), typeof(BindingObserver),
           new PropertyMetadata(new PropertyChangedCallback(OnChange)));

        /// <summary>
        /// Convert always returns null, so the stored value stays null and notification comes from
        /// Convert rather than this callback.
        /// </summary>
        private static void OnChange(DependencyObject o, DependencyPropertyChangedEventArgs arg)
        {
        }

        /// <summary>
        /// The source values are ignored; only the fact that WPF re-evaluated matters.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            RaiseChanged();
            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

}
