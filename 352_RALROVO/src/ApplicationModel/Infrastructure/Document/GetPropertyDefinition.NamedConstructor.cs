/*
 * Adds a constructor for read-only properties whose value comes from a getter. The Readonly flag
 * is always OR-ed in, whatever flags the caller passes.
 */
using System;

namespace RALROVO.ApplicationModel.Infrastructure.Document
{
    public partial class GetPropertyDefinition<T>
    {
        /// <summary>A new readonly property computed by the getter.</summary>
        public GetPropertyDefinition(string name, Func<object, T> getter, PropertyFlags flags = PropertyFlags.Normal)
            : base(name, default(T), null, flags | PropertyFlags.Readonly)
        {
            // A null getter fails here at construction, so Getter is never left unset.
            if (getter == null)
                throw new ArgumentNullException();

            Getter = getter;
        }
    }
}
