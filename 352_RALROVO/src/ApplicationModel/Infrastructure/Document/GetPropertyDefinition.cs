/*
 * A read-only property whose value is computed on every read by calling the getter with the
 * target. Nothing is stored, so a write throws NotSupportedException and the property always
 * reports its default.
 */
using System;

namespace RALROVO.ApplicationModel.Infrastructure.Document
{
    /// <summary>
    /// Defines a readonly property that enables the user to specify the getter function.
    /// </summary>
    /// <typeparam name="T">type of the property value</typeparam>
    public partial class GetPropertyDefinition<T>
        : PropertyDefinitionBase<T>
    {
        #region Properties 

        public Func<object, T> Getter { get; private set; }

        #endregion
        #region Constructors

        public GetPropertyDefinition(
            PropertyDefinitionBase<T> baseprop,
            Func<object, T> getter)
            : base(baseprop)
        {
            // The getter is rejected here when null, so GetInternal never checks it.
            if (getter == null)
                throw new ArgumentNullException();

            Getter = getter;
        }
        
        #endregion
        #region Implementation

        protected override void RefreshInternal(PropertyFlagsState state)
        {
            RaisePropertyChangedOnTarget(state.Target);
        }

        protected override object GetInternal(PropertyFlagsState state)
        {
           return Getter(state.Target);
        }

        protected override void SetInternal(PropertyFlagsState state, object value)
        {
            throw new NotSupportedException();
        }

        protected override bool HasDefaultValueInternal(PropertyFlagsState state)
        {
            // There is no stored value that could differ from the default.
            return true;
        }

        #endregion
    }
}
