/*
 * Keeps the values of data-point table gadgets and items in line with their HMI inheritance state.
 * Inherited or default values come from HmiGadgetManager and are written only when they differ
 * from the stored value. Writes made through the property grid first record an inheritance state
 * on the gadget and then store the value. The copy helpers carry a value and its inheritance state
 * over from an HMI text gadget to a table gadget.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.Properties;
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.DpTableTemplateModel
{
    public static class PropertyHmiInheritanceHelpers
    {
        /// <summary>
        /// The result of TryGetDefaultValueForProperty is not checked, so whatever it leaves in
        /// inheritedValue is compared with the current value.
        /// </summary>
        public static void UpdateInheritanceAndValue(DpTableGadget gadget, PropertyDefinitionBase property)
        {
            HmiGadgetManager.Current.TryGetDefaultValueForProperty(property, gadget, out var inheritedValue, true);

            var gadgetValue = property.Get(gadget);

            // When inheritedValue is non-null, its Equals is used; otherwise the current value's
            // Equals is used. If both are null, the expression yields false, so null is still
            // written.
            if (!(inheritedValue?.Equals(gadgetValue) ?? gadgetValue?.Equals(inheritedValue) ?? false))
                property.Set(gadget, inheritedValue);
        }

        /// <summary>
        /// Works like UpdateInheritanceAndValue, but the default is looked up on the item's gadget
        /// and written to the item itself. Targets that are not a DpTableItem with a gadget are
        /// ignored.
        /// </summary>
        public static void UpdateDpItemPropertyFromDpGadget(object target, PropertyDefinitionBase property)
        {
            if (target is DpTableItem dpItem && DpTableItemProperties.GadgetProperty.Get(dpItem) is DpTableGadget gadget)
            {
                HmiGadgetManager.Current.TryGetDefaultValueForProperty(property, gadget, out var inheritedValue, true);

                var value = property.Get(dpItem);

                if (!(inheritedValue?.Equals(value) ?? value?.Equals(inheritedValue) ?? false))
                    property.Set(dpItem, inheritedValue);
            }
        }

        /// <summary>
        /// Refreshes every inherited or default-valued property on each gadget behind a property
        /// grid target. Unwrapped items that are not DpTableGadget are skipped.
        /// </summary>
        public static void UpdateInheritedAndDefaultProperties(object target)
        {
            var unwrapped = SimplePropertyGrid.UnwrapTarget(target);

            foreach (var item in unwrapped)
            {
                if (item is DpTableGadget gadget)
                {
                    foreach (var property in gadget.GetInheritedOrDefaultValueProperties())
                        UpdateInheritanceAndValue(gadget, property);
                }
            }
        }

        /// <summary>
        /// For a DpTableItem, the inheritance state goes to its gadget while the value is still set
        /// on the item itself. The state is recorded before the value is written.
        /// </summary>
        public static void SetPropertyValueWithInheritance<T>(object wrappedTarget, PropertyDefinitionBase<T> prop, T value, HmiInheritance state = HmiInheritance.DirectValue)
        {
            var unwrapped = SimplePropertyGrid.UnwrapTarget(wrappedTarget);

            foreach (var item in unwrapped)
            {
                var gadget = item as DpTableGadget;
                if (item is DpTableItem)
                    gadget = DpTableItemProperties.GadgetProperty.Get(item);
                if (gadget is not null)
                    SetInheritanceInfo<T>(gadget, prop, state);
                item.Set(prop, value);
            }
        }

        /// <summary>
        /// Does nothing when the gadget has no inheritance info, and writes only when the stored
        /// state differs from the requested one.
        /// </summary>
        public static void SetInheritanceInfo<T>(DpTableGadget gadget, PropertyDefinitionBase<T> prop, HmiInheritance state)
        {
            Hmi.Base.HmiPropertyInheritanceInfo inheritanceInfo = gadget.Get<Hmi.Base.HmiPropertyInheritanceInfo>(DpTableGadgetProperties.PropertyInheritanceInfo);
            if (inheritanceInfo is not null)
            {
                if (inheritanceInfo.GetInheritanceInfoForProperty(prop) != state)
                    inheritanceInfo.SetInheritance(prop, state);
            }
        }

        public static void SetPropertyCopyInheritance<T>(PropertyDefinitionBase<T> sourceProperty, PropertyDefinitionBase<T> targetProperty, IHmiTextGadget sourceGadget, DpTableGadget tableGadget, Func<T, T> transformation = null)
        {
            // Without a transformation, the value is copied unchanged.
            SetPropertyCopyInheritance<T, T>(sourceProperty, targetProperty, sourceGadget, tableGadget, transformation ?? (x => x));
        }

        public static void SetPropertyCopyInheritance<TFrom, TTo>(PropertyDefinitionBase<TFrom> sourceProperty, PropertyDefinitionBase<TTo> targetProperty, IHmiTextGadget sourceGadget, DpTableGadget tableGadget, Func<TFrom, TTo> conversion)
        {
            // The source property's inheritance state is reused for the target, so a copied value
            // keeps whether it was direct or inherited.
            var sourceInheritance = sourceGadget.InheritanceInfo.GetInheritanceInfoForProperty(sourceProperty);
            TFrom rawValue = sourceProperty.Get(sourceGadget);
            TTo value = conversion(rawValue);
            SetPropertyValueWithInheritance(tableGadget, targetProperty, value, sourceInheritance);
        }
    }
}
