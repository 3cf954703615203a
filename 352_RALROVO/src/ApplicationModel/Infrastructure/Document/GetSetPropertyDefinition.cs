/*
 * A property whose value lives on the target object itself. Reads cast the target to Ttarget and
 * call Getter, writes call Setter, and both delegates are required at construction. The definition
 * stores nothing, so refreshing only raises the change notification on the target.
 */
using System;

namespace RALROVO.ApplicationModel.Infrastructure.Document
{
    /// <summary>
    /// Defines a typed property that enables the user to specify the getter and setter functions.
    /// </summary>
    /// <typeparam name="T">type of the property value</typeparam>
    /// <typeparam name="Ttarget">type of property's target</typeparam>
    public partial class GetSetPropertyDefinition<T, Ttarget>
        : PropertyDefinitionBase<T>
    {
        #region Properties 

        public Func<Ttarget, T> Getter { get; private set; }
        public Action<Ttarget, T> Setter { get; private set; }

        #endregion
        #region Constructors

        public GetSetPropertyDefinition(
            PropertyDefinitionBase<T> baseprop,
            Func<Ttarget, T> getter, Action<Ttarget, T> setter)
            : base(baseprop)
        {
            if (getter == null
                || setter == null)
                throw new ArgumentNullException();

            Getter = getter;
            Setter = setter;
        }

        #endregion
        #region Implementation

        protected override void RefreshInternal(PropertyFlagsState state)
        {
            RaisePropertyChangedOnTarget(state.Target);
        }

        protected override object GetInternal(PropertyFlagsState state)
        {
            // The cast throws InvalidCastException if the target is not a Ttarget.
            return Getter((Ttarget)state.Target);
        }

        protected override void SetInternal(PropertyFlagsState state, object value)
        {
            // Unboxing a null value for a value-type T throws NullReferenceException before the
            // setter runs.
            Setter((Ttarget)state.Target, (T)value);
        }

        protected override bool HasDefaultValueInternal(PropertyFlagsState state)
        {
            // Always false, so the value is never treated as a default that could be skipped.
            return false;
        }

        #endregion
    }
}
