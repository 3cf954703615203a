/*
 * Adds a constructor for properties read and written through delegates the caller supplies. Unlike
 * the get-only form, it keeps the caller's flags unchanged and passes defaultValue on to the base.
 */
using System;

namespace RALROVO.ApplicationModel.Infrastructure.Document
{
    public partial class GetSetPropertyDefinition<T, Ttarget>
    {
        /// <summary>A new property read and written through the getter and setter.</summary>
        public GetSetPropertyDefinition(string name, Func<Ttarget, T> getter, Action<Ttarget, T> setter, PropertyFlags flags = PropertyFlags.Normal, T defaultValue = default(T))
            : base(name, defaultValue, null, flags)
        {
            // Both delegates are required; if either is null, the constructor throws
            // ArgumentNullException without a parameter name.
            if (getter == null
                || setter == null)
                throw new ArgumentNullException();

            Getter = getter;
            Setter = setter;
        }
    }
}
