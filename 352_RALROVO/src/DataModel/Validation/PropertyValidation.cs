/*
 * Defines checks on single properties of model objects, and the attribute that attaches them to
 * properties. Each PropertyValidationAttribute on a property names a validation type and optional
 * parameters, and GetValidationFor reads these attributes by reflection and creates one validation
 * per attribute. Validate reads the property's value from a target, coerces it to the checked type
 * and returns 0 or an error flag. GetErrorInfo turns that flag into text, and every check shown
 * uses 1 for failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace RALROVO.DataModel.Validation
{
    /// <summary>A check of one property of a model object: 0 when valid, else a flag whose text GetErrorInfo gives.</summary>
    public interface IPropertyValidation
    {
        PropertyInfo Property { get; }
        int Validate(object target);
        string GetErrorInfo(int flag);
    }

    public abstract class PropertyValidation<T> : IPropertyValidation
    {
        protected PropertyValidation(PropertyInfo pi)
        {
            Property = pi;
        }

        public PropertyInfo Property { get; private set; }

        public int Validate(object target)
        {
            object value = Property.GetValue(target, null);
            // A value that is not a T, including null, is checked as default(T). For example, a
            // null int? read by a RangedIntValidation over <1, 10> becomes 0 and fails.
            return ValidateCore(target, value is T ? (T)value : default(T));
        }

        public string GetErrorInfo(int flag)
        {
            return GetErrorInfoCore(flag);
        }

        protected abstract int ValidateCore(object target, T value);

        protected virtual string GetErrorInfoCore(int flag)
        {
            // The base text only tells success from failure; subclasses give a message for flag 1
            // and an empty string otherwise.
            return flag == 0 ? string.Empty : "invalid value";
        }
    }

    public class NotEmptyStringValidation : PropertyValidation<string>
    {
        public NotEmptyStringValidation(PropertyInfo pi) : base(pi) { }

        protected override int ValidateCore(object target, string value)
        {
            return string.IsNullOrEmpty(value) ? 1 : 0;
        }

        protected override string GetErrorInfoCore(int flag)
        {
            return flag == 1 ? "value is empty" : string.Empty;
        }
    }

    /// <summary>The string must match the regular expression given as parameter (whole string).</summary>
    public class StringValidation : PropertyValidation<string>
    {
        private readonly Regex m_Regex;

        public StringValidation(PropertyInfo pi, object[] parameters) : base(pi)
        {
            // The pattern is wrapped in an anchored non-capturing group so that it must match the
            // whole value. The parameter "a|b" becomes ^(?:a|b)$, which accepts "a" and rejects
            // "ab". Plain anchors would bind only to the outer alternatives.
            m_Regex = new Regex("^(?:" + (string)parameters[0] + ")$");
        }

        protected override int ValidateCore(object target, string value)
        {
            // Null fails even when the pattern would accept an empty string.
            return value != null && m_Regex.IsMatch(value) ? 0 : 1;
        }

        protected override string GetErrorInfoCore(int flag)
        {
            return flag == 1 ? "value has invalid format" : string.Empty;
        }
    }

    /// <summary>The int must lie between the two parameters (both included).</summary>
    public class RangedIntValidation : PropertyValidation<int>
    {
        private readonly int m_Min;
        private readonly int m_Max;

        public RangedIntValidation(PropertyInfo pi, object[] parameters) : base(pi)
        {
            // Convert.ToInt32 accepts any convertible parameter, so a short or a numeric string
            // also works; a non-numeric string throws here.
            m_Min = Convert.ToInt32(parameters[0]);
            m_Max = Convert.ToInt32(parameters[1]);
        }

        protected override int ValidateCore(object target, int value)
        {
            // Both bounds are inclusive: with parameters 1 and 10, the values 1 and 10 give 0,
            // while 0 and 11 give 1.
            return value < m_Min || value > m_Max ? 1 : 0;
        }

        protected override string GetErrorInfoCore(int flag)
        {
            return flag == 1 ? string.Format("value is out of range <{0}, {1}>", m_Min, m_Max) : string.Empty;
        }
    }

    /// <summary>
    /// The value must be one of the possible values: the parameters (a list, or the values
    /// themselves) unless a derived class gives them per target.
    /// </summary>
    public class EnumeratedValidation<T> : PropertyValidation<T>
    {
        private readonly T[] m_Values;

        public EnumeratedValidation(PropertyInfo pi) : this(pi, null) { }

        public EnumeratedValidation(PropertyInfo pi, object[] parameters) : base(pi)
        {
            // A single parameter that is itself a sequence of T is taken as the list of values.
            // Otherwise each parameter is one value and must be a T, or Cast throws here. For T
            // char, a single "abc" counts as a sequence and yields 'a', 'b' and 'c'.
            if (parameters == null)
                m_Values = new T[0];
            else if (parameters.Length == 1 && parameters[0] is IEnumerable<T>)
                m_Values = ((IEnumerable<T>)parameters[0]).ToArray();
            else
                m_Values = parameters.Cast<T>().ToArray();
        }

        public IEnumerable<T> GetPossibleValues(object target)
        {
            return GetValues(target);
        }

        /// <summary>
        /// Derived classes compute the allowed values from the target here. GetPossibleValues and
        /// ValidateCore both go through this method, so the values offered and the values accepted
        /// agree.
        /// </summary>
        protected virtual IEnumerable<T> GetValues(object target)
        {
            return m_Values;
        }

        protected override int ValidateCore(object target, T value)
        {
            return GetValues(target).Contains(value) ? 0 : 1;
        }

        protected override string GetErrorInfoCore(int flag)
        {
            return flag == 1 ? "value is not one of the possible values" : string.Empty;
        }
    }

    /// <summary>A list of mail addresses separated by ';' or ','; each valid address is remembered for completions.</summary>
    public class MailValidation : PropertyValidation<string>
    {
        private static readonly Regex s_Mail = new Regex(@"^[^@\s;,]+@[^@\s;,]+\.[^@\s;,]+$");
        private static readonly SortedSet<string> s_Cache = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);

        public MailValidation(PropertyInfo pi) : base(pi) { }

        public static IEnumerable<string> GetCachedMailList()
        {
            lock (s_Cache) return s_Cache.ToList();
        }

        protected override int ValidateCore(object target, string value)
        {
            if (string.IsNullOrEmpty(value)) return 1;
            var parts = value.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToList();
            if (parts.Count == 0 || parts.Any(x => !s_Mail.IsMatch(x))) return 1;
            // Addresses are cached only when the whole list is valid.
            lock (s_Cache) foreach (var p in parts) s_Cache.Add(p);
            return 0;
        }

        protected override string GetErrorInfoCore(int flag)
        {
            return flag == 1 ? "invalid mail address" : string.Empty;
        }
    }
}

namespace RALROVO.DataModel.PropertyGridViews
{
    using RALROVO.DataModel.Validation;

    /// <summary>
    /// Names the validation of a property; the validation is created with (PropertyInfo) or, when
    /// Parameters are given, (PropertyInfo, object[]).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true, Inherited = true)]
    public class PropertyValidationAttribute : Attribute
    {
        public PropertyValidationAttribute(Type validationType, params object[] parameters)
        {
            ValidationType = validationType;
            // An empty parameter list is stored as null, which CreateValidation reads as a request
            // for the one-argument constructor.
            Parameters = parameters != null && parameters.Length > 0 ? parameters : null;
        }

        public Type ValidationType { get; private set; }
        public object[] Parameters { get; set; }

        public IPropertyValidation CreateValidation(PropertyInfo pi)
        {
            // Parameters go to the (PropertyInfo, object[]) constructor only when the type has
            // one. Otherwise they are dropped and the (PropertyInfo) constructor is used.
            // Activator throws when the constructor it needs is missing.
            if (Parameters != null && ValidationType.GetConstructor(new[] { typeof(PropertyInfo), typeof(object[]) }) != null)
                return (IPropertyValidation)Activator.CreateInstance(ValidationType, pi, Parameters);
            return (IPropertyValidation)Activator.CreateInstance(ValidationType, pi);
        }

        /// <summary>The validations of every public property of the type.</summary>
        public static IEnumerable<IPropertyValidation> GetValidationFor(Type t)
        {
            // Inherited attributes count as well, and a property with several attributes yields
            // several validations. ToList creates them all at once rather than on every
            // enumeration.
            return t.GetProperties(BindingFlags.Instance | BindingFlags.Public)
                .SelectMany(pi => GetValidationFor(pi))
                .ToList();
        }

        public static IEnumerable<IPropertyValidation> GetValidationFor(PropertyInfo pi)
        {
            return pi.GetCustomAttributes(typeof(PropertyValidationAttribute), true)
                .Cast<PropertyValidationAttribute>()
                .Select(a => a.CreateValidation(pi))
                .ToList();
        }
    }
}
