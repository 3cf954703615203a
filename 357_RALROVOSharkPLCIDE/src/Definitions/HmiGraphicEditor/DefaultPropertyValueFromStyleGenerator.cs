/*
 * Works out a gadget property's default value by searching style sets in a fixed order. The order
 * is: the style set active in HmiGraphicStyleContext, the style document the gadget itself belongs
 * to, the set named on the gadget, and then the set named on its page. Only the first set found is
 * asked for the value. If it has none, the default styles are tried, then an optional fallback.
 * GetDefaultValue wraps this search for any IHmiGadget and can mark a found value as inherited.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    // The mark GadgetStyleManager's check looks for (a property's default comes from the styles).
    /// <summary>A default-value generator that takes the value from the gadget's styles.</summary>
    public interface IDefaultPropertyValueFromStyleGenerator
    {
    }

    public class DefaultPropertyValueFromStyleGenerator<T> : HmiGadgetPropertyDefultValueGenerator<T>, IDefaultPropertyValueFromStyleGenerator, IHmiGadgetPropertyDefaultValueGenerator
    {
        /// <summary>
        /// Kept apart from m_FallbackValue so that a fallback equal to default(T), such as 0 or
        /// null, still counts; only the fallback constructor sets it.
        /// </summary>
        private bool m_HasFallbackValue;
        private bool m_TryDefaultStyle;
        private T m_FallbackValue;

        /// <summary>
        /// Chains to the other constructor first, so m_TryDefaultStyle is set before the fallback
        /// fields.
        /// </summary>
        public DefaultPropertyValueFromStyleGenerator(PropertyDefinitionBase<T> targetProperty, T fallbackValue, bool tryDefaultStyle = true)
            : this(targetProperty, tryDefaultStyle)
        {
            this.m_HasFallbackValue = true;
            this.m_FallbackValue = fallbackValue;
        }

        public DefaultPropertyValueFromStyleGenerator(PropertyDefinitionBase<T> targetProperty, bool tryDefaultStyle = true)
            : base(targetProperty)
        {
            this.m_TryDefaultStyle = tryDefaultStyle;
        }

        private bool _GetDefaultValue(GadgetBase gadget, out object value)
        {
            value = default(T);
            GadgetStyles gadgetStyles = HmiGraphicStyleContext.CurrentStyle;

            // Only when no style context is active, a gadget whose parent item is a default or
            // user style document takes its values from that document.
            if (gadgetStyles == null)
            {
                Item item = gadget.ParentItem;

                if (item != null && item.IsAnyItemOf("hmi_default_graphic_gadget_styles", "hmi_graphic_gadget_styles"))
                {
                    gadgetStyles = item.GetDocument() as GadgetStyles;
                }
            }

            if (gadgetStyles == null)
            {
                gadgetStyles = GadgetStyleManager.Current.GetStyles(GadgetProperties.GadgetStylesProperty.Get(gadget));
            }

            if (gadgetStyles == null)
            {
                GraphicEditorPageBase page = gadget.ParentPage;

                if (page != null)
                {
                    gadgetStyles = GadgetStyleManager.Current.GetStyles(GraphicEditorPageProperties.GadgetStylesProperty.Get(page));
                }
            }

            // A style set that lacks the property does not send the search on to the gadget's or
            // page's named set; only DefaultStyles and the fallback remain.
            if (gadgetStyles != null && gadgetStyles.TryGetStyleValue<object>(this.Property, gadget, out value))
            {
                return true;
            }

            // The identity check avoids asking DefaultStyles twice. Example: with no named set on
            // gadget or page, gadgetStyles stays null, which differs from DefaultStyles, so the
            // defaults are tried.
            if (this.m_TryDefaultStyle && gadgetStyles != GadgetStyleManager.Current.DefaultStyles)
            {
                gadgetStyles = GadgetStyleManager.Current.DefaultStyles;

                if (gadgetStyles != null && gadgetStyles.TryGetStyleValue<object>(this.Property, gadget, out value))
                {
                    return true;
                }
            }

            if (this.m_HasFallbackValue)
            {
                value = m_FallbackValue;
                return true;
            }

            return false;
        }

        public override bool GetDefaultValue(IHmiGadget obj, out object value, bool setInheritanceInfo)
        {
            value = default(T);
            GadgetBase gadget = obj as GadgetBase;

            if (gadget == null)
            {
                return false;
            }

            if (this._GetDefaultValue(gadget, out value))
            {
                // The property is marked as inherited on every successful path, including the
                // fallback.
                if (setInheritanceInfo)
                {
                    gadget.InheritanceInfo.SetInheritance(this.Property, HmiInheritance.InheritedValue);
                }

                return true;
            }
            return false;
        }

        public static DefaultPropertyValueFromStyleGenerator<T> Create(PropertyDefinitionBase<T> property, T fallbackValue, bool tryDefaultStyle = true)
        {
            return new DefaultPropertyValueFromStyleGenerator<T>(property, fallbackValue, tryDefaultStyle);
        }

        public static DefaultPropertyValueFromStyleGenerator<T> Create(PropertyDefinitionBase<T> property, bool tryDefaultStyle = true)
        {
            return new DefaultPropertyValueFromStyleGenerator<T>(property, tryDefaultStyle);
        }
    }
}
