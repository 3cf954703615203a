using System;
using System.Collections.Generic;
using System.ComponentModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;

namespace RALROVO.ApplicationModel.View.SimplePropertyGrid
{
    /// <summary>
    /// The view of one property of a target in the property grid. SimplePropertyView&lt;T&gt; holds
    /// the value and its rules; wrappers (decorators) stack behaviour on an inner view, and all
    /// views of a stack are found by name or role through AllViews. SetTarget points the view at
    /// a target (AfterTargetSetBeforeRefresh, then Refresh); the rules' sensitivity and the
    /// target's own property changes refresh it.
    /// </summary>
    public abstract class SimplePropertyView : ViewModelBase<object>, IChild<object>
    {
        private readonly ParentInfo<object> m_ParentInfo = new ParentInfo<object>();
        private PropertyDefinitionBase m_Property;
        private INotifyPropertyChanged m_ObservedItem;
        private Func<object, bool> m_WriteabilityPredicate;
        private Func<object, bool> m_VisibilityPredicate;
        private Func<object, Action, IDisposable> m_Sensitivity;
        private SensitivityRefreshAction? m_SensitivityRefreshAction;
        private IDisposable m_SensitivitySubscription;
        private bool m_IsWritable;

        protected SimplePropertyView(object target, PropertyDefinitionBase property)
            : base(target)
        {
            m_Property = property;
            AllViewsLazy = new Lazy<IDictionary<string, SimplePropertyView>>(() =>
            {
                var all = new Dictionary<string, SimplePropertyView>();
                all[ViewName] = this;
                foreach (var role in ViewRole)
                    if (!all.ContainsKey(role))
                        all[role] = this;
                return new DefaultValueDictionary<string, SimplePropertyView>() { Wrapped = all };
            });
            ObserveWrappedItem();
        }

        public IParentInfo<object> ParentInfo
        {
            get { return m_ParentInfo; }
        }

        public PropertyDefinitionBase Property
        {
            get { return m_Property; }
            private set { DoPropertyChange(ref m_Property, "Property", value); }
        }

        /// <summary>The property's name (empty without a property).</summary>
        public string Name
        {
            get { return m_Property == null ? string.Empty : m_Property.Name; }
        }

        /// <summary>The name the view is known by among the views of its stack.</summary>
        public abstract string ViewName { get; }

        /// <summary>Other names the view answers to among the views of its stack.</summary>
        public virtual IEnumerable<string> ViewRole
        {
            get { return new string[0]; }
        }

        protected Lazy<IDictionary<string, SimplePropertyView>> AllViewsLazy { get; set; }

        /// <summary>The views of the stack this view is in, by name and role (null for a missing name).</summary>
        public IDictionary<string, SimplePropertyView> AllViews
        {
            get { return AllViewsLazy.Value; }
        }

        /// <summary>Whether the value can be set on the target (the rules' writeability).</summary>
        public bool IsWritable
        {
            get { return m_IsWritable; }
            private set { DoPropertyChange(ref m_IsWritable, "IsWritable", value); }
        }

        /// <summary>The rules as the view and its wrappers modify them.</summary>
        public SimplePropertyGridRules<T> ModifyRules<T>(SimplePropertyGridRules<T> rules)
        {
            return ((SimplePropertyView<T>)this).ModifyRulesInternal(rules);
        }

        /// <summary>Gives the view its (modified) rules, and follows their sensitivity.</summary>
        public void SetRules<T>(SimplePropertyGridRules<T> rules)
        {
            ((SimplePropertyView<T>)this).SetRulesInternal(rules);
            m_WriteabilityPredicate = rules.WriteabilityPredicate;
            m_VisibilityPredicate = rules.VisibilityPredicate;
            m_Sensitivity = rules.Sensitivity;
            m_SensitivityRefreshAction = rules.SensitivityRefreshAction;
            Subscribe();
        }

        /// <summary>Points the view at a target and property, then refreshes it.</summary>
        public void SetTarget(object target, PropertyDefinitionBase property)
        {
            WrappedItem = target;
            Property = property;
            ObserveWrappedItem();
            Subscribe();
            AfterTargetSetBeforeRefresh();
            Refresh();
        }

        protected virtual void AfterTargetSetBeforeRefresh()
        {
        }

        /// <summary>Reads the visibility, writeability and value again.</summary>
        protected internal virtual void Refresh()
        {
            var target = WrappedItem;
            IsVisible = target != null && (m_VisibilityPredicate == null || m_VisibilityPredicate(target));
            IsWritable = target != null && (m_WriteabilityPredicate == null || m_WriteabilityPredicate(target));
            RefreshValue();
        }

        /// <summary>Reads the value again.</summary>
        public virtual void RefreshValue()
        {
            RaisePropertyChanged("Value");
        }

        /// <summary>Drops the rules and the target.</summary>
        public virtual void ResetRulesAndTarget()
        {
            if (m_SensitivitySubscription != null)
                m_SensitivitySubscription.Dispose();
            m_SensitivitySubscription = null;
            m_Sensitivity = null;
            m_WriteabilityPredicate = null;
            m_VisibilityPredicate = null;
            WrappedItem = null;
            ObserveWrappedItem();
        }

        /// <summary>A property of the target has changed; the view's own property refreshes the value.</summary>
        protected virtual void OnWrappedItemPropertyChanged(string propertyName)
        {
            if (m_Property != null && (string.IsNullOrEmpty(propertyName) || propertyName == m_Property.Name))
                RefreshValue();
        }

        private void Subscribe()
        {
            if (m_SensitivitySubscription != null)
                m_SensitivitySubscription.Dispose();
            m_SensitivitySubscription = null;

            var target = WrappedItem;
            if (m_Sensitivity == null || target == null)
                return;

            var refreshAction = m_SensitivityRefreshAction ?? SensitivityRefreshAction.DefaultRefresh;
            m_SensitivitySubscription = m_Sensitivity(target, () =>
            {
                if ((refreshAction & (SensitivityRefreshAction.DefaultRefresh | SensitivityRefreshAction.RefreshVisual)) != 0)
                    Refresh();
                else if ((refreshAction & SensitivityRefreshAction.RefreshValue) != 0)
                    RefreshValue();
            });
        }

        private void ObserveWrappedItem()
        {
            if (m_ObservedItem != null)
                m_ObservedItem.PropertyChanged -= WrappedItem_PropertyChanged;
            m_ObservedItem = WrappedItem as INotifyPropertyChanged;
            if (m_ObservedItem != null)
                m_ObservedItem.PropertyChanged += WrappedItem_PropertyChanged;
        }

        private void WrappedItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnWrappedItemPropertyChanged(e.PropertyName);
        }
    }
}
