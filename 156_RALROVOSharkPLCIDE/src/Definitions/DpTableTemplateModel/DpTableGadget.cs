/*
 * Models one gadget of a data point table. A type id selects its definition among those
 * ScadaGadgetManager lists, and a weak back-reference points to the owning DpTableItem.
 * Inheritance data and the variable link live in property definitions set on the instance. The
 * serializer methods read and write only the type id. Clone copies the rest and clears the Id, so
 * a new one can be assigned, as DpIdGenerator.UpdateDpId does.
 */
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.UndoRedo;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions.DpTableTemplateModel
{
    [SerializationGuid("7FEB9176-56F8-45EB-B60C-B9BD8E0127D2")]
    [Undo]
    public class DpTableGadget : PropertyChangedNotifierBase, IHmiGadget, IHmiLinkedGadget, IRalrovoSerializable, IExposedChangedNotificationMethod, IPropertyGridChildTarget
    {
        /// <summary>
        /// GetInheritedOrDefaultValueProperties keeps a property only when its inheritance state is
        /// one of these two.
        /// </summary>
        private static readonly HmiInheritance[] InheritedInheritanceTypes = new[] { HmiInheritance.InheritedValue, HmiInheritance.DefaultValue };

        #region Properties.

        private string m_TypeId;

        [Undo]
        public string TypeId
        {
            get => m_TypeId;
            set => DoPropertyChange(ref m_TypeId, nameof(TypeId), StringHelper.InternSafe(value));
        }

        /// <summary>
        /// Weak, so the gadget does not keep its item alive; Parent returns null once the item is
        /// collected or when none was set.
        /// </summary>
        private WeakReference m_ParentRef;

        [Undo]
        [UndoSupressDelveInto]
        public DpTableItem Parent
        {
            get
            {
                var parentRef = m_ParentRef;
                if (parentRef != null && parentRef.TryGetTarget<DpTableItem>(out var parent)) return parent;
                return null;
            }
            set
            {
                var parent = Parent;
                // Reassigning the same item raises neither the changing nor the changed
                // notification.
                if (parent == value) return;

                this.RaisePropertyChanging(nameof(Parent));

                if (value == null) m_ParentRef = null;
                else m_ParentRef = WeakExtensions.AsWeakRef(value);

                this.RaisePropertyChanged(nameof(Parent));
            }
        }

        /// <summary>
        /// Linear search over the registered definitions; returns null when none carries this
        /// TypeId.
        /// </summary>
        public DpTableGadgetDefinition GadgetDefinition => ScadaGadgetManager.Current.DpTableGadgetDefinitions.FirstOrDefault(g => g.TypeId.Equals(TypeId));

        public HmiPropertyInheritanceInfo InheritanceInfo => this.Get(DpTableGadgetProperties.PropertyInheritanceInfo);

        public HmiInheritance GetInheritanceForProperty(PropertyDefinitionBase property) => InheritanceInfo.GetInheritanceInfoForProperty(property);
        public IEnumerable<PropertyDefinitionBase> GetInheritedOrDefaultValueProperties()
        {
            var inheritanceInfo = InheritanceInfo;

            // Empty when no inheritance info is stored. Otherwise the result is a list filtered to
            // copyable, writable, exportable properties defined for this gadget.
            return inheritanceInfo == null
                ? Enumerable.Empty<PropertyDefinitionBase>()
                : DefinitionManager.Current.Properties
                    .Where(x => x.IsCopyable && !x.IsReadonly &&
                                x.IsDefinedFor(this) &&
                                !MetadataBaseProperties.DontExportProperty.Get(x) &&
                                InheritedInheritanceTypes.Contains(inheritanceInfo.GetInheritanceInfoForProperty(x)))
                .ToList();
        }

        #endregion

        IHmiLinkBase IHmiLinkedGadget.Link => DpTableGadgetProperties.VariableLinkProperty.Get(this);

        #region IRalrovoSerializable implementation

        string IRalrovoSerializable.DefaultName => GetType().Name;

        Guid IRalrovoSerializable.TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

        #endregion

        public DpTableGadget() { }

        public DpTableGadget(string typeId)
            : this()
        {
            TypeId = typeId;
        }
        void IRalrovoSerializable.ReadFrom(IReader reader)
        {
            // Sets the field rather than the TypeId setter, so DoPropertyChange does not run while
            // reading; the default passed for a missing attribute is an empty string.
            m_TypeId = StringHelper.InternSafe(reader.ReadValueAsAttribute<string>("http://dev.jalmedor.eu/shark-ide-2", nameof(TypeId), string.Empty));
        }

        void IRalrovoSerializable.WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute<string>("http://dev.jalmedor.eu/shark-ide-2", nameof(TypeId), TypeId);
        }

        #region IExposedChangedNotificationMethod implementation

        void IExposedChangedNotificationMethod.RaisePropertyChanged(string propertyName)
        {
            // Called through this, the name cannot bind to the explicit interface member, so it
            // does not recurse.
            this.RaisePropertyChanged(propertyName);
        }

        #endregion

        #region ICloneable implemenetation

        public object Clone()
        {
            var clone = new DpTableGadget(TypeId);
            Factory.Current.DeepInto(this, clone);
            ((PropertyDefinitionBase)ItemProperties.IdProperty).Set(clone, PropertyDefinitionBase.UnsetValue);
            return clone;
        }

        #endregion
    }
}
