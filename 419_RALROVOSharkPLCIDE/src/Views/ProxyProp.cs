/*
 * A property definition that holds no values itself and serves reads and writes only through the
 * override interfaces. It forwards them to the wrapped property on a target produced by a resolver
 * delegate. GetOverrideFor must run first: it stores the inspected object in a thread-static weak
 * reference. HasDefaultValue, Get, TryGetNonDefaultValue and Set then resolve that stored object
 * and call the wrapped property. When nothing live is stored, reads fall back to defaults and Set
 * does nothing.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Views
{
    /// <summary>
    /// A proxy <see cref="PropertyDefinitionBase"/> that forwards reading and writing to the wrapped property
    /// on a target resolved at runtime from the subject it is asked about.
    /// </summary>
    internal class ProxyProp<T> : PropertyDefinitionBase<T>, IPropertyDefinitionOverrideSource, IPropertyDefinitionOverride, IProxyProperty
    {
        /// <summary>
        /// One slot per thread, shared by every ProxyProp&lt;T&gt; with the same T, because static
        /// fields belong to the closed generic type. Each thread starts with null, which is why
        /// every entry point creates the weak reference lazily.
        /// </summary>
        [ThreadStatic]
        private static WeakReference<object> m_Target = null;

        /// <summary>
        /// Maps the inspected object to the object the wrapped property actually reads; the manager
        /// passes its ResolveTargetGeneric.
        /// </summary>
        private readonly Func<object, object> m_TargetResolver;

        #region Constructor
        /// <summary>
        /// The wrapped definition becomes BaseProperty and its default becomes this proxy's
        /// DefaultValue. No getter is passed, since values come from the override members.
        /// </summary>
        public ProxyProp(PropertyDefinitionBase<T> wrapped, Func<object, object> targetResolver) : base(wrapped, wrapped.DefaultValue, (Func<object, T>)null, (object)null)
        {
            m_TargetResolver = targetResolver;
        }
        #endregion
        #region Functionality
        /// <summary>
        /// The direct accessors all throw, so values are reachable only through the override
        /// interfaces.
        /// </summary>
        protected override object GetInternal(PropertyFlagsState state)
        {
            throw new NotSupportedException();
        }
        protected override bool HasDefaultValueInternal(PropertyFlagsState state)
        {
            throw new NotSupportedException();
        }
        protected override void RefreshInternal(PropertyFlagsState state)
        {
            throw new NotSupportedException();
        }
        protected override void SetInternal(PropertyFlagsState state, object value)
        {
            throw new NotSupportedException();
        }
        #endregion

        #region IPropertyDefinitionOverrideSource
        IPropertyDefinitionOverride IPropertyDefinitionOverrideSource.GetOverrideFor(object target)
        {
            if (m_Target == null)
            {
                m_Target = new WeakReference<object>(null);
            }

            // Asked about itself, the proxy returns null and leaves the stored target unchanged.
            if(target == this)
            {
                return null;
            }

            m_Target.SetTarget(target);
            return this;
        }
        #endregion
        #region IPropertyDefinitionOverride
        bool IPropertyDefinitionOverride.HasDefaultValue(PropertyDefinitionBase prop)
        {
            if(m_Target == null)
            {
                m_Target = new WeakReference<object>(null);
            }

            object resolvedTarget = null;
            if(m_Target.TryGetTarget(out resolvedTarget))
            {
                // With no live target, the value counts as default.
                return EqualityComparer<T>.Default.Equals(Getter(resolvedTarget), DefaultValue);
            }
            else
            {
                return true;
            }
        }
        private T Getter(object target)
        {
            // The resolver may yield null, in which case the wrapped property's default is
            // returned without reading.
            target = ResolveTarget(target);
            if(target != null)
            {
                return (T)BaseProperty.Get(target);
            }
            else
            {
                return (T)BaseProperty.DefaultValue;
            }
        }
        private void Setter(object target, T value)
        {
            target = ResolveTarget(target);
            if(target != null)
            {
                BaseProperty.Set(target, value);
            }
        }
        private object ResolveTarget(object target)
        {
            return m_TargetResolver(target);
        }
        bool IPropertyDefinitionOverride.IsDefinedFor(PropertyDefinitionBase prop)
        {
            return true;
        }
        object IPropertyDefinitionOverride.Get(PropertyDefinitionBase prop)
        {
            if (m_Target == null)
            {
                m_Target = new WeakReference<object>(null);
            }

            if (prop != this)
            {
                // Any other property gets a zero value: an int property yields 0 from
                // Activator.CreateInstance, and a reference type yields null.
                if (prop.PropertyValueType.IsValueType)
                {
                    return Activator.CreateInstance(prop.PropertyValueType);
                }
                else
                {
                    return null;
                }
            }
            
            object resolvedTarget = null;
            if (m_Target.TryGetTarget(out resolvedTarget))
            {
                return Getter(resolvedTarget);
            }
            else if (prop.PropertyValueType.IsValueType)
            {
                return Activator.CreateInstance(prop.PropertyValueType);
            }
            else
            {
                return null;
            }
        }
        bool IPropertyDefinitionOverride.TryGetNonDefaultValue(PropertyDefinitionBase prop, out object value)
        {
            if (m_Target == null)
            {
                m_Target = new WeakReference<object>(null);
            }

            // For another property, its default is handed back and reported as non-default.
            if (prop != this)
            {
                value = prop.DefaultValue;
                return true;
            }

            object resolvedTarget = null;
            if (m_Target.TryGetTarget(out resolvedTarget))
            {
                var toSetValue = Getter(resolvedTarget);
                value = toSetValue;
                // Example: with DefaultValue 0 and the target reading 3, value is 3 and the result
                // is true; if the target reads 0, the result is false.
                return !EqualityComparer<T>.Default.Equals(toSetValue, DefaultValue);
            }
            else
            {
                value = prop.DefaultValue;
                return false;
            }
        }
        void IPropertyDefinitionOverride.Set(PropertyDefinitionBase prop, object value)
        {
            if (m_Target == null)
            {
                m_Target = new WeakReference<object>(null);
            }

            object resolvedTarget = null;
            if (m_Target.TryGetTarget(out resolvedTarget))
            {
                // UnsetValue is compared by reference and turns the write into a reset.
                if (value == PropertyDefinitionBase.UnsetValue)
                {
                    ResetValueInternal(resolvedTarget);
                }
                else
                {
                    Setter(resolvedTarget, (T)value);
                }
            }
        }
        /// <summary>
        /// Overridable reset; the base version writes DefaultValue through the same resolving
        /// setter.
        /// </summary>
        protected virtual void ResetValueInternal(object target)
        {
            Setter(target, DefaultValue);
        }
        void IPropertyDefinitionOverride.Refresh()
        {
        }
        #endregion

        #region IProxyProperty
        /// <summary>
        /// Lets wrapping rules reach the original definition, for instance to take its default
        /// value.
        /// </summary>
        PropertyDefinitionBase IProxyProperty.SourceProperty => BaseProperty;
        #endregion
    }
}
