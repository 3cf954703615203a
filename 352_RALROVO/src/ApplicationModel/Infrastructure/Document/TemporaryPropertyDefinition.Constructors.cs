using System;

namespace RALROVO.ApplicationModel.Infrastructure.Document
{
    public partial class TemporaryPropertyDefinition<T, Ttarget>
    {
        /// <summary>A property whose value is read and written on the target through the given delegates.</summary>
        public TemporaryPropertyDefinition(string name, Func<Ttarget, T> getter, Action<Ttarget, T> setter)
            : base(name)
        {
            Getter = getter;
            Setter = setter;
        }

        /// <summary>The same, with the property's metadata (e.g. the ST type a grid row edits).</summary>
        public TemporaryPropertyDefinition(string name, Func<Ttarget, T> getter, Action<Ttarget, T> setter, object metadata)
            : base(name, metadata: metadata)
        {
            Getter = getter;
            Setter = setter;
        }
    }
}
