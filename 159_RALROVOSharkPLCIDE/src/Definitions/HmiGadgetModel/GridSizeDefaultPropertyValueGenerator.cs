/*
 * Supplies a gadget property's default as a fixed multiple of that gadget's grid size, optionally
 * marking the property as holding its default value.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGadgetModel
{
    internal class GridSizeDefaultPropertyValueGenerator : HmiGadgetPropertyDefultValueGenerator<int>
    {
        protected int m_Value;

        public GridSizeDefaultPropertyValueGenerator(PropertyDefinitionBase<int> targetProperty, int value)
            : base(targetProperty)
        {
            m_Value = value;
        }

        public override bool GetDefaultValue(IHmiGadget gadget, out object value, bool setInheritanceInfo = true)
        {
            // The stored multiplier scales with the gadget's grid, e.g. 3 on a grid size of 8
            // yields 24, boxed into the out object.
            value = m_Value * (gadget as GadgetBase).GetGridSize();

            if (setInheritanceInfo)
            {
                SetInheritanceInfo(gadget, HmiInheritance.DefaultValue);
            }

            return true;
        }
    }
}
