using System;
using System.Collections.Generic;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.ApplicationModel.View.SimplePropertyGrid
{
    /// <summary>
    /// Makes the rules of one property for a target (and the object it was reached from); null when
    /// the property is not the one it makes rules for.
    /// </summary>
    public delegate SimplePropertyGridRules SimplePropertyGridRulesBuilder(PropertyDefinitionBase prop, object targetSource, object target);

    /// <summary>A set of rule builders a generator offers for the targets of one type (Add&lt;T&gt;).</summary>
    public class SimplePropertyGridOptions
    {
        private readonly SimplePropertyGridRulesBuilder[] m_Builders;

        public SimplePropertyGridOptions(params SimplePropertyGridRulesBuilder[] builders)
        {
            m_Builders = builders ?? new SimplePropertyGridRulesBuilder[0];
        }

        /// <summary>The rules of the first builder that makes rules for the property; null when none does.</summary>
        public SimplePropertyGridRules GenerateRulesFor(PropertyDefinitionBase prop, object targetSource, object target)
        {
            foreach (var builder in m_Builders)
            {
                var rules = builder(prop, targetSource, target);
                if (rules != null)
                    return rules;
            }
            return null;
        }
    }

    public abstract partial class SimplePropertyGridRulesGenerator
    {
        private readonly List<KeyValuePair<Type, SimplePropertyGridOptions>> m_Options = new List<KeyValuePair<Type, SimplePropertyGridOptions>>();

        /// <summary>Offers the options' rules for targets of type TTarget.</summary>
        protected void Add<TTarget>(params SimplePropertyGridOptions[] options)
        {
            foreach (var option in options)
                m_Options.Add(new KeyValuePair<Type, SimplePropertyGridOptions>(typeof(TTarget), option));
        }

        protected static SimplePropertyGridOptions MakeSimplePropertyGridOptions(params SimplePropertyGridRulesBuilder[] builders)
        {
            return new SimplePropertyGridOptions(builders);
        }

        /// <summary>
        /// Rules for a property whose value lives on another object than the grid's target (e.g. the
        /// target's metadata): the resolver gives that object for a target and the property.
        /// </summary>
        protected static MetadataGroupRulesBuilder MetdataGroupBuilder(Func<object, PropertyDefinitionBase, object> resolver)
        {
            return new MetadataGroupRulesBuilder(resolver);
        }

        /// <summary>The rules of the options added for the target's type; null when none makes rules for the property.</summary>
        protected SimplePropertyGridRules GenerateRulesFromOptions(PropertyDefinitionBase prop, object targetSource, object target)
        {
            foreach (var option in m_Options)
            {
                if (!option.Key.IsInstanceOfType(target))
                    continue;
                var rules = option.Value.GenerateRulesFor(prop, targetSource, target);
                if (rules != null)
                    return rules;
            }
            return null;
        }
    }

    /// <summary>
    /// Builds the rules of one property whose value is read from and written to the object the
    /// resolver gives for the grid's target (nothing is written when it gives none).
    /// </summary>
    public class MetadataGroupRulesBuilder
    {
        private readonly Func<object, PropertyDefinitionBase, object> m_Resolver;
        private Func<PropertyDefinitionBase, object, SimplePropertyGridRules> m_Rules;
        private PropertyDefinitionBase m_Property;
        private bool m_Readonly;
        private Func<object, Action, IDisposable> m_Sensitivity;

        public MetadataGroupRulesBuilder(Func<object, PropertyDefinitionBase, object> resolver)
        {
            m_Resolver = resolver ?? throw new ArgumentNullException(nameof(resolver));
        }

        /// <summary>The section of the metadata the value belongs to (e.g. "BINARY", "COMMENT").</summary>
        public string Group { get; private set; }

        /// <summary>The entry's description text.</summary>
        public string DescriptionText { get; private set; }

        public MetadataGroupRulesBuilder String(PropertyDefinitionBase<string> prop, string group, Action<object, string> setter)
        {
            Group = group;
            return Value(prop, setter, null, null);
        }

        /// <summary>A description (text) entry.</summary>
        public MetadataGroupRulesBuilder Description(PropertyDefinitionBase<string> prop, Action<object, string> setter, string group)
        {
            Group = group;
            return Value(prop, setter, null, null);
        }

        public MetadataGroupRulesBuilder Option(PropertyDefinitionBase<string> prop, Func<object, IEnumerable<string>> options, Action<object, string> setter)
        {
            return Value(prop, setter, null, options);
        }

        /// <summary>A number entry of the given value type.</summary>
        public MetadataGroupRulesBuilder Number<T>(PropertyDefinitionBase<T> prop, Type numberType, Action<object, T> setter, Func<object, T, Exception> validation = null)
        {
            return Value(prop, setter, validation, null);
        }

        /// <summary>Writable only where the resolver gives an object to write to.</summary>
        public MetadataGroupRulesBuilder Readonly
        {
            get
            {
                m_Readonly = true;
                return this;
            }
        }

        public MetadataGroupRulesBuilder Sensitive(Func<object, Action, IDisposable> sensitivity)
        {
            m_Sensitivity = sensitivity;
            return this;
        }

        public MetadataGroupRulesBuilder Description(string description)
        {
            DescriptionText = description;
            return this;
        }

        /// <summary>The rules for the property this builder is for; null for any other.</summary>
        public SimplePropertyGridRules Build(PropertyDefinitionBase prop, object targetSource, object target)
        {
            if (m_Rules == null || !ReferenceEquals(prop, m_Property))
                return null;
            return m_Rules(prop, target);
        }

        private MetadataGroupRulesBuilder Value<T>(PropertyDefinitionBase<T> prop, Action<object, T> setter, Func<object, T, Exception> validation, Func<object, IEnumerable<T>> options)
        {
            m_Property = prop;
            m_Rules = (p, target) => new SimplePropertyGridRules<T>
            {
                Property = prop,
                Getter = t =>
                {
                    var source = m_Resolver(t, prop);
                    return source == null ? prop.DefaultValue : prop.Get(source);
                },
                Setter = (t, value) =>
                {
                    var source = m_Resolver(t, prop);
                    if (source != null)
                        setter(source, value);
                },
                Validation = validation == null ? null : new Func<object, T, Exception>((t, value) => validation(m_Resolver(t, prop) ?? t, value)),
                OptionGenerator = options,
                WriteabilityPredicate = m_Readonly ? new Func<object, bool>(t => m_Resolver(t, prop) != null) : null,
                Sensitivity = m_Sensitivity,
            };
            return this;
        }
    }
}
