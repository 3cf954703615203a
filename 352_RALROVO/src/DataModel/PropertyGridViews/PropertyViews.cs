using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using RALROVO.Core.Utility;
using RALROVO.DataModel.Validation;

namespace RALROVO.DataModel.PropertyGridViews
{
    /// <summary>The keys of a property's view info (PropertyViewInfoAttribute).</summary>
    public static class PropertyViewIdentification
    {
        public const string Name = "Name";
        public const string ToolTip = "ToolTip";
        public const string Group = "Group";
        public const string InvalidTypeHint = "InvalidTypeHint";
        public const string ValidationHint = "ValidationHint";
    }

    /// <summary>A row of a property grid: it shows and edits one property (or a group) of the target objects.</summary>
    public interface IPropertyView : INotifyPropertyChanged
    {
        IEnumerable<object> TargetObjects { get; }
        object PropertyViewInfo { get; }
        IPropertyViewRules Rules { get; }
        bool IsVisible { get; }
        bool IsWriteable { get; }
        string ErrorInfo { get; }
        bool CanInvokeEditor { get; }
        void InvokeEditor();
        void OtherPropertyHasChanged(IPropertyView changed);
        event EventHandler ValueChanged;
    }

    /// <summary>A property view of one named property.</summary>
    public interface ISinglePropertyView : IPropertyView
    {
        string TargetPropertyName { get; }
    }

    /// <summary>Decides whether a property view is shown and editable.</summary>
    public interface IPropertyViewRules
    {
        bool GetIsVisible(IPropertyView view);
        bool GetIsWriteable(IPropertyView view);
    }

    /// <summary>Names the rules of a property.</summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class PropertyRulesAttribute : Attribute
    {
        public PropertyRulesAttribute(Type rulesType) { RulesType = rulesType; }
        public Type RulesType { get; private set; }

        public static IPropertyViewRules GetRulesFor(PropertyInfo pi)
        {
            var a = pi == null ? null : (PropertyRulesAttribute)pi.GetCustomAttributes(typeof(PropertyRulesAttribute), true).FirstOrDefault();
            return a == null ? null : (IPropertyViewRules)Activator.CreateInstance(a.RulesType);
        }
    }

    /// <summary>A property view of the class made by the given type, created with (IEnumerable&lt;object&gt; targets).</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class PropertyViewAttribute : Attribute
    {
        public PropertyViewAttribute(Type propertyViewType) { PropertyViewType = propertyViewType; }
        public Type PropertyViewType { get; private set; }

        public virtual string Key { get { return PropertyViewType.FullName; } }

        public virtual IPropertyView CreateView(IEnumerable<object> targets)
        {
            return (IPropertyView)Activator.CreateInstance(PropertyViewType, targets);
        }
    }

    /// <summary>
    /// A property view of one property of the class; without PropertyViewType the view follows the
    /// property's type (string, bool, int, enum, other).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class SinglePropertyViewAttribute : PropertyViewAttribute
    {
        public SinglePropertyViewAttribute(string propertyName) : base(null) { PropertyName = propertyName; }

        public string PropertyName { get; private set; }
        public new Type PropertyViewType { get; set; }

        public override string Key { get { return PropertyName; } }

        public override IPropertyView CreateView(IEnumerable<object> targets)
        {
            Type viewType = PropertyViewType;
            if (viewType == null)
            {
                PropertyInfo pi = targets.First().GetType().GetProperty(PropertyName);
                Type t = pi.PropertyType;
                if (t == typeof(string)) viewType = typeof(StringPropertyView);
                else if (t == typeof(bool)) viewType = typeof(BoolPropertyView);
                else if (t == typeof(int)) viewType = typeof(IntPropertyView);
                else if (t.IsEnum) viewType = typeof(EnumPropertyView<>).MakeGenericType(t);
                else viewType = typeof(SinglePropertyView<>).MakeGenericType(t);
            }
            return (IPropertyView)Activator.CreateInstance(viewType, PropertyName, targets);
        }

        /// <summary>The attributes shared by every target's class (a view is shown only when all targets have it).</summary>
        public static IEnumerable<PropertyViewAttribute> GetCommonViews(IEnumerable<object> targets)
        {
            List<PropertyViewAttribute> result = null;
            foreach (var t in targets.Select(x => x.GetType()).Distinct())
            {
                var views = t.GetCustomAttributes(typeof(PropertyViewAttribute), true).Cast<PropertyViewAttribute>().ToList();
                result = result == null ? views : result.Where(r => views.Any(v => v.GetType() == r.GetType() && v.Key == r.Key)).ToList();
            }
            return result ?? new List<PropertyViewAttribute>();
        }
    }

    /// <summary>
    /// Base of the property views: the targets, the local value pushed down to the targets
    /// (PropagateValueDown) or read up from them (PropagateValueUp), and its validation.
    /// </summary>
    public abstract class PropertyViewBase : PropertyChangedNotifierBase, IPropertyView
    {
        private readonly List<object> m_Targets;
        private string m_ErrorInfo;
        private bool m_Propagating;

        protected PropertyViewBase(string propertyName, IEnumerable<object> targets)
        {
            PropertyName = propertyName;
            m_Targets = (targets ?? Enumerable.Empty<object>()).ToList();
        }

        public string PropertyName { get; private set; }

        public IEnumerable<object> TargetObjects { get { return m_Targets; } }

        public abstract object PropertyViewInfo { get; }

        public abstract IPropertyViewRules Rules { get; }

        public bool IsVisible { get { return Rules == null || Rules.GetIsVisible(this); } }

        public bool IsWriteable { get { return Rules == null || Rules.GetIsWriteable(this); } }

        public string ErrorInfo
        {
            get { return m_ErrorInfo; }
            protected set { DoPropertyChange(ref m_ErrorInfo, "ErrorInfo", value); }
        }

        public event EventHandler ValueChanged;

        /// <summary>Writes the local value to the targets (unless it is being read from them) and validates it.</summary>
        protected void InvokePropagateValueDown()
        {
            if (m_Propagating) return;
            m_Propagating = true;
            try
            {
                PropagateValueDownCore(m_Targets);
            }
            finally
            {
                m_Propagating = false;
            }
            ValidateValue();
            var h = ValueChanged;
            if (h != null) h(this, EventArgs.Empty);
        }

        /// <summary>Reads the targets' value into the local value.</summary>
        protected void InvokePropagateValueUp()
        {
            if (m_Propagating) return;
            m_Propagating = true;
            try
            {
                PropagateValueUpCore(m_Targets);
            }
            finally
            {
                m_Propagating = false;
            }
            ValidateValue();
        }

        protected abstract void PropagateValueDownCore(IEnumerable<object> targets);

        protected abstract void PropagateValueUpCore(IEnumerable<object> targets);

        /// <summary>0 when the value is valid.</summary>
        protected abstract int ValidateValueCore();

        protected void ValidateValue()
        {
            ValidateValueCore();
        }

        public bool CanInvokeEditor { get { return OnCanInvokeEditor(); } }

        public void InvokeEditor() { if (OnCanInvokeEditor()) OnInvokeEditor(); }

        public virtual bool OnCanInvokeEditor() { return false; }

        public virtual void OnInvokeEditor() { }

        /// <summary>Another view of the same grid changed its value.</summary>
        public virtual void OtherPropertyHasChanged(IPropertyView changed)
        {
            RaisePropertyChanged("IsVisible");
            RaisePropertyChanged("IsWriteable");
        }
    }

    /// <summary>
    /// The view of one property of the targets: Value shows the targets' common value (or what
    /// ResolveValue makes of different values) and setting it writes every target.
    /// </summary>
    public class SinglePropertyView<T> : PropertyViewBase, ISinglePropertyView
    {
        private T m_Value;
        private bool m_HasValue;

        public SinglePropertyView(string propertyName, IEnumerable<object> targets) : base(propertyName, targets)
        {
            foreach (var target in TargetObjects.OfType<INotifyPropertyChanged>())
                target.PropertyChanged += OnTargetPropertyChanged;
            InvokePropagateValueUp();
        }

        public string TargetPropertyName { get { return PropertyName; } }

        /// <summary>False when the targets hold different values.</summary>
        public bool HasValue
        {
            get { return m_HasValue; }
            private set { DoPropertyChange(ref m_HasValue, "HasValue", value); }
        }

        public T Value
        {
            get { return m_Value; }
            set
            {
                m_Value = value;
                HasValue = true;
                RaisePropertyChanged("Value");
                InvokePropagateValueDown();
            }
        }

        protected PropertyInfo TargetProperty(object target)
        {
            return target.GetType().GetProperty(PropertyName);
        }

        public override object PropertyViewInfo
        {
            get
            {
                var target = TargetObjects.FirstOrDefault();
                return target == null ? null : PropertyViewInfoAttribute.GetPropertyViewInfoFor(TargetProperty(target));
            }
        }

        public override IPropertyViewRules Rules
        {
            get
            {
                var target = TargetObjects.FirstOrDefault();
                return target == null ? null : PropertyRulesAttribute.GetRulesFor(TargetProperty(target));
            }
        }

        protected override void PropagateValueDownCore(IEnumerable<object> targets)
        {
            foreach (var target in targets)
            {
                var pi = TargetProperty(target);
                if (pi != null && pi.CanWrite)
                    pi.SetValue(target, m_Value, null);
            }
        }

        protected override void PropagateValueUpCore(IEnumerable<object> targets)
        {
            var values = targets.Select(t => TargetProperty(t)).Zip(targets, (pi, t) => pi == null ? null : pi.GetValue(t, null)).ToArray();
            bool same = values.Distinct().Count() <= 1;
            object value = same ? values.FirstOrDefault() : ResolveValue(values);
            m_Value = value is T ? (T)value : default(T);
            m_HasValue = same && values.Length > 0;
            RaisePropertyChanged("Value");
            RaisePropertyChanged("HasValue");
        }

        /// <summary>The value shown when the targets differ: none by default.</summary>
        protected virtual object ResolveValue(object[] values)
        {
            return default(T);
        }

        /// <summary>Runs the property's validations on every target; the first failure's text becomes ErrorInfo.</summary>
        protected override int ValidateValueCore()
        {
            foreach (var target in TargetObjects)
            {
                foreach (var validation in PropertyValidationAttribute.GetValidationFor(TargetProperty(target)))
                {
                    int errorCode = validation.Validate(target);
                    if (errorCode != 0)
                    {
                        ErrorInfo = validation.GetErrorInfo(errorCode);
                        return errorCode;
                    }
                }
            }
            ErrorInfo = null;
            return 0;
        }

        private void OnTargetPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == PropertyName || string.IsNullOrEmpty(e.PropertyName))
                InvokePropagateValueUp();
        }
    }

    public class StringPropertyView : SinglePropertyView<string>
    {
        public StringPropertyView(string propertyName, IEnumerable<object> targets) : base(propertyName, targets) { }
    }

    public class BoolPropertyView : SinglePropertyView<bool>
    {
        public BoolPropertyView(string propertyName, IEnumerable<object> targets) : base(propertyName, targets) { }
    }

    public class IntPropertyView : SinglePropertyView<int>
    {
        public IntPropertyView(string propertyName, IEnumerable<object> targets) : base(propertyName, targets) { }
    }

    /// <summary>
    /// A property with a list of possible values: those of the property's EnumeratedValidation
    /// common to all targets (override GetValues to give them otherwise).
    /// </summary>
    public class EnumeratedPropertyView<T> : SinglePropertyView<T>
    {
        public EnumeratedPropertyView(string propertyName, IEnumerable<object> targets) : base(propertyName, targets) { }

        public IEnumerable<T> PossibleValues
        {
            get
            {
                IEnumerable<T> result = null;
                foreach (var target in TargetObjects)
                {
                    var values = GetValues(target).ToList();
                    result = result == null ? values : result.Intersect(values).ToList();
                }
                return result ?? Enumerable.Empty<T>();
            }
        }

        protected virtual IEnumerable<T> GetValues(object target)
        {
            return PropertyValidationAttribute.GetValidationFor(TargetProperty(target))
                .OfType<EnumeratedValidation<T>>()
                .SelectMany(v => v.GetPossibleValues(target));
        }
    }

    public class StringEnumPropertyView : EnumeratedPropertyView<string>
    {
        public StringEnumPropertyView(string propertyName, IEnumerable<object> targets) : base(propertyName, targets) { }
    }

    /// <summary>An enum property: its possible values are the enum's values.</summary>
    public class EnumPropertyView<T> : EnumeratedPropertyView<T>
    {
        public EnumPropertyView(string propertyName, IEnumerable<object> targets) : base(propertyName, targets) { }

        protected override IEnumerable<T> GetValues(object target)
        {
            return Enum.GetValues(typeof(T)).Cast<T>();
        }
    }

    /// <summary>
    /// The property grid: for the TargetItems, a view of each property view attribute their
    /// classes share; a view's change is told to the other views.
    /// </summary>
    public class PropertyGridView : PropertyChangedNotifierBase
    {
        private IEnumerable<object> m_TargetItems;
        private readonly ObservableCollection<IPropertyView> m_Properties = new ObservableCollection<IPropertyView>();

        public ObservableCollection<IPropertyView> Properties { get { return m_Properties; } }

        public IEnumerable<object> TargetItems
        {
            get { return m_TargetItems; }
            set
            {
                m_TargetItems = value == null ? null : value.ToList();
                Rebuild();
                RaisePropertyChanged("TargetItems");
            }
        }

        private void Rebuild()
        {
            foreach (var v in m_Properties) v.ValueChanged -= OnViewValueChanged;
            m_Properties.Clear();
            if (m_TargetItems == null || !m_TargetItems.Any()) return;
            foreach (var a in SinglePropertyViewAttribute.GetCommonViews(m_TargetItems))
            {
                var view = a.CreateView(m_TargetItems);
                view.ValueChanged += OnViewValueChanged;
                m_Properties.Add(view);
            }
        }

        private void OnViewValueChanged(object sender, EventArgs e)
        {
            foreach (var v in m_Properties.Where(x => x != sender).ToList())
                v.OtherPropertyHasChanged((IPropertyView)sender);
        }
    }
}
