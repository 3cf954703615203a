using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.Hmi.Base
{
    /// <summary>
    /// Gives a gadget property the same default value for every gadget it is exported for
    /// (gadget names, fonts, colours, time-outs), recorded as a default value.
    /// </summary>
    public class ConstantDefaultPropertyValueGenerator<T> : HmiGadgetPropertyDefultValueGenerator<T>
    {
        private readonly T m_Value;

        public ConstantDefaultPropertyValueGenerator(PropertyDefinitionBase<T> targetProperty, T value)
            : base(targetProperty)
        {
            m_Value = value;
        }

        public override bool GetDefaultValue(IHmiGadget gadget, out object value, bool setInheritanceInfo)
        {
            value = m_Value;

            if (setInheritanceInfo)
            {
                SetInheritanceInfo(gadget, HmiInheritance.DefaultValue);
            }

            return true;
        }
    }
}
