/*
 * Its ordinary get, set, refresh and default paths all throw, so it acts only as an override.
 * GetOverrideFor records the given target for the calling thread in a weak reference and returns
 * the definition itself. The IPropertyDefinitionOverride members then read and write that target
 * through Getter and Setter. When the target was never set or has been collected, reads give the
 * type's default value, and writes do nothing. Each member must run on the thread that called
 * GetOverrideFor.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace RALROVO.ApplicationModel.Infrastructure.Document
{
    public partial class TemporaryPropertyDefinition<T, Ttarget>
        : PropertyDefinitionBase<T>
        , IPropertyDefinitionOverride
        , IPropertyDefinitionOverrideSource
        where Ttarget : class
    {
        public Func<Ttarget, T> Getter { get; private set; }
        public Action<Ttarget, T> Setter { get; private set; }
        
        protected override void RefreshInternal(PropertyFlagsState state)
        {
            throw new NotSupportedException();
        }

        protected override object GetInternal(PropertyFlagsState state)
        {
            throw new NotSupportedException();
        }

        protected override void SetInternal(PropertyFlagsState state, object value)
        {
            throw new NotSupportedException();
        }

        protected override bool HasDefaultValueInternal(PropertyFlagsState state)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Per-thread storage keeps concurrent callers from overwriting each other's target. The
        /// weak reference does not keep the target alive.
        /// </summary>
        readonly ThreadLocal<WeakReference<Ttarget>> m_TargetPerThread = new ThreadLocal<WeakReference<Ttarget>>();

        /// <summary>
        /// The thread-local value starts null on every thread, which is why each member creates an
        /// empty weak reference first.
        /// </summary>
        WeakReference<Ttarget> m_Target
        {
            get { return m_TargetPerThread.Value; }
            set { m_TargetPerThread.Value = value; }
        }

        IPropertyDefinitionOverride IPropertyDefinitionOverrideSource.GetOverrideFor(object target)
        {
            //Initialize
            if (m_Target == null)
                m_Target = new WeakReference<Ttarget>(null);

            //Don't get temporary property for itself.
            if (ReferenceEquals(target, this))
            {
                return null;
            }
            else //Temporary properties use the provided target, instead of within the this context.
            {
                // Throws InvalidCastException when the target is not a Ttarget. The new target
                // replaces any earlier one recorded on this thread.
                m_Target.SetTarget((Ttarget)target);

                return this;
            }
        }

        bool IPropertyDefinitionOverride.HasDefaultValue(PropertyDefinitionBase prop)
        {
            if (m_Target == null)
                m_Target = new WeakReference<Ttarget>(null);

            Ttarget target = null;

            // An unset or collected target counts as holding its default.
            return !m_Target.TryGetTarget(out target)
                || HasDefaultValueInternal(target);
        }

        /// <summary>
        /// Determines whether the property has default value based upon the default value and current getter.
        /// </summary>
        /// <param name="target">target of concern</param>
        /// <returns>
        /// true  -  if the target holds the same value with the default one
        /// false -  otherwise
        /// </returns>
        protected virtual bool HasDefaultValueInternal(Ttarget target)
        {
            // Compares the live getter result with DefaultValue using the type's default equality.
            return EqualityComparer<T>.Default.Equals(Getter(target), DefaultValue);
        }

        bool IPropertyDefinitionOverride.IsDefinedFor(PropertyDefinitionBase prop)
        {
            return true;
        }

        object IPropertyDefinitionOverride.Get(PropertyDefinitionBase prop)
        {
            if (m_Target == null)
                m_Target = new WeakReference<Ttarget>(null);

            // Any definition other than this one gets its value type's default. For example, an
            // int property gets a boxed 0, and a reference type gets null.
            if (!ReferenceEquals(prop, this))
            {
                if (prop.PropertyValueType.IsValueType)
                    return Activator.CreateInstance(prop.PropertyValueType);
                else
                    return null;
            }

            Ttarget target = null;

            if (m_Target.TryGetTarget(out target))
                return Getter(target);
            else
            {
                if (prop.PropertyValueType.IsValueType)
                    return Activator.CreateInstance(prop.PropertyValueType);
                else
                    return null;
            }
        }

        bool IPropertyDefinitionOverride.TryGetNonDefaultValue(PropertyDefinitionBase prop, out object value)
        {
            if (m_Target == null)
                m_Target = new WeakReference<Ttarget>(null);

            Ttarget target = null;

            // With no live target the property holds its default.
            if (!m_Target.TryGetTarget(out target))
            {
                // Reports the base definition's DefaultValue and returns false.
                value = prop.DefaultValue;
                return false;
            }

            return TryGetNonDefaultValueImpl(prop, target, out value);
        }

        /// <summary>
        /// The target's value when it differs from the default value.
        /// </summary>
        protected virtual bool TryGetNonDefaultValueImpl(PropertyDefinitionBase prop, Ttarget target, out object value)
        {
            var current = Getter(target);
            value = current;
            // For example, a getter returning 5 with DefaultValue 0 yields value 5 and true.
            return !EqualityComparer<T>.Default.Equals(current, DefaultValue);
        }

        void IPropertyDefinitionOverride.Set(PropertyDefinitionBase prop, object value)
        {
            if (m_Target == null)
                m_Target = new WeakReference<Ttarget>(null);

            Ttarget target = null;

            if (m_Target.TryGetTarget(out target))
            {
                // UnsetValue is matched by reference and routed to ResetValueInternal instead of
                // being cast to T.
                if (value == UnsetValue)
                    ResetValueInternal(target);
                else
                    Setter(target, (T)value);
            }
        }

        /// <summary>
        /// What resetting writes to the target; the base writes DefaultValue through the setter.
        /// </summary>
        protected virtual void ResetValueInternal(Ttarget target)
        {
            Setter(target, DefaultValue);
        }

        void IPropertyDefinitionOverride.Refresh()
        {
            if (m_Target == null)
                m_Target = new WeakReference<Ttarget>(null);

            Ttarget target;

            // Without a live target, no change notification is raised.
            if (m_Target.TryGetTarget(out target))
            {
                RaisePropertyChangedOnTarget(target);
            }
        }
    }
}
