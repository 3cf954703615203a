using System;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.Hmi.Base
{
    /// <summary>
    /// Base of the default-value generators of one gadget property: the property it serves and
    /// the inheritance state it records on the gadget for the value it gave.
    /// </summary>
    public abstract class HmiGadgetPropertyDefultValueGenerator<T> : IHmiGadgetPropertyDefaultValueGenerator
    {
        protected HmiGadgetPropertyDefultValueGenerator(PropertyDefinitionBase<T> targetProperty)
        {
            Property = targetProperty ?? throw new ArgumentNullException(nameof(targetProperty));
        }

        public PropertyDefinitionBase Property { get; }

        public abstract bool GetDefaultValue(IHmiGadget gadget, out object value, bool setInheritanceInfo);

        /// <summary>
        /// Records in the gadget's inheritance info where the value of <see cref="Property"/> came from.
        /// </summary>
        protected virtual void SetInheritanceInfo(IHmiGadget gadget, HmiInheritance state)
        {
            HmiGadgetBaseProperties.PropertyInheritanceInfo.Get(gadget)?.SetInheritance(Property, state);
        }
    }
}
