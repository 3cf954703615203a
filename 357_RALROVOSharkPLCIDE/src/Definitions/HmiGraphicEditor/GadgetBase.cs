using System;
using System.Linq;
using System.Threading;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    /// <summary>
    /// A gadget of a graphic HMI page or template, of the gadget type its type id names: an item
    /// (the views wrap it as their WrappedItem; its properties are the item's, saved with it).
    /// The page that holds it sets <see cref="ParentPage"/> and <see cref="ParentItem"/> (the
    /// template's item) when it is added and clears them when it is removed.
    /// </summary>
    public class GadgetBase : Item, IHmiGadget
    {
        private static int m_GlobalErrorId;
        private int? m_CurrentErrorId;
        private bool m_HasError;
        private bool m_HasWarning;

        public GadgetBase(string typeId)
            : base(typeId)
        {
        }

        /// <summary>The item of the document (template, style) the gadget belongs to.</summary>
        public Item ParentItem { get; set; }

        /// <summary>The page that holds the gadget.</summary>
        public GraphicEditorPageBase ParentPage { get; set; }

        /// <summary>The definition of the gadget's type (name, toolbox group, view).</summary>
        public HmiGraphicGadgetDefinition GadgetDefinition =>
            HmiGraphicGadgetManager.Current.HmiGraphicGadgetDefinitions.OfType<HmiGraphicGadgetDefinition>()
                .FirstOrDefault(g => string.Equals(g.TypeId, TypeId, StringComparison.InvariantCultureIgnoreCase));

        /// <summary>Where each property's value comes from (direct, default, style, linked…).</summary>
        public HmiPropertyInheritanceInfo InheritanceInfo => HmiGadgetBaseProperties.PropertyInheritanceInfo.Get(this);

        /// <summary>Set by the build's validation: the gadget shows its error or warning mark.</summary>
        public bool HasError
        {
            get => m_HasError;
            set => DoPropertyChange(ref m_HasError, nameof(HasError), value);
        }

        public bool HasWarning
        {
            get => m_HasWarning;
            set => DoPropertyChange(ref m_HasWarning, nameof(HasWarning), value);
        }

        /// <summary>Assigns an id the first time it is needed and keeps it afterwards (as the page's).</summary>
        public int GetCreateErrorId()
        {
            if (!m_CurrentErrorId.HasValue)
                m_CurrentErrorId = Interlocked.Increment(ref m_GlobalErrorId);
            return m_CurrentErrorId.Value;
        }

        /// <summary>A deep copy: a gadget of the same type with the copyable property values (as an item's copy).</summary>
        public new GadgetBase Clone()
        {
            return (GadgetBase)Factory.Current.DeepCopy(this, t => new GadgetBase(t.TypeId), false);
        }

        /// <summary>Sets the field and announces the change (for the mirrored gadgets' own values).</summary>
        protected bool ChangeProperty<T>(ref T field, T value, string propertyName)
        {
            return DoPropertyChange(ref field, propertyName, value);
        }

        /// <summary>
        /// Properties whose value is inherited are not copied, because their source would supply
        /// them anyway (as the text gadgets do). When asDirectValue is true the inheritance check
        /// is skipped.
        /// </summary>
        public virtual bool ShouldCopyPropertyToAnotherGadget(PropertyDefinitionBase prop, GadgetBase targetGadget, bool asDirectValue = false)
        {
            if (prop.Equals(HmiGadgetBaseProperties.PropertyInheritanceInfo))
                return false;

            if (!asDirectValue && InheritanceInfo?.GetInheritanceInfoForProperty(prop) == HmiInheritance.InheritedValue)
                return false;

            return true;
        }

        /// <summary>A gadget that follows its linked variable (the mirrors) overrides this; a plain gadget does nothing.</summary>
        protected virtual void OnLinkedVariableChanged()
        {
        }

        public virtual bool CanPastePropertyFromAnotherGadget(PropertyDefinitionBase prop, GadgetBase sourceGadget)
        {
            return true;
        }
    }
}
