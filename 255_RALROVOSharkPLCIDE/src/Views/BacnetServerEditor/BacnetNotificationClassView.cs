using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Filtering;
using RALROVO.ApplicationModel.View.Sorting;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.BacnetServerModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Views.BacnetServerEditor
{
    /// <summary>
    /// Row view model for one notification class. It edits through a NotificationClassPrototype, so
    /// the grid can show, discard or commit pending edits.
    /// </summary>
    public class BacnetNotificationClassView : ModelViewModel<BacnetNotificationClassView.NotificationClassPrototype>,
        IChild<object>,
        IDeletable,
        ISelectable
    {
        /// <summary>
        /// Editable copy of a notification class: edits are kept in a per-property change map over
        /// the source instead of being written into it, so discarding them leaves the source
        /// untouched.
        /// </summary>
        public class NotificationClassPrototype : BacnetNotificationClass,
        IPropertyDefinitionOverride,
        IDisposable
        {
            private Boolean m_HasChanges;
            private BacnetNotificationClass m_Source;
            private IDisposable m_SourceSubscription;
            private Dictionary<PropertyDefinitionBase, Object> m_Changes;

            //=========================================================================================

            public Boolean HasChanges
            {
                get { return m_HasChanges; }
                private set { DoPropertyChange(ref m_HasChanges, nameof(HasChanges), value); }
            }

            public BacnetNotificationClass Source
            {
                get { return m_Source; }
            }

            //=========================================================================================

            public NotificationClassPrototype(BacnetNotificationClass source)
            {
                m_Source = source;
                m_Changes = new Dictionary<PropertyDefinitionBase, Object>();
                // Subscribing with an empty property name forwards every source change, so bound
                // views refresh values that have no pending override.
                m_SourceSubscription = source.AddPropertyChangedHandler(OnSourcePropertyChanged, String.Empty);
            }

            //------------------------------------------------------------------------------

            private void OnSourcePropertyChanged(BacnetNotificationClass source, String propertyName)
            {
                RaisePropertyChanged(propertyName);
            }

            //=========================================================================================

            Object IPropertyDefinitionOverride.Get(PropertyDefinitionBase prop)
            {
                Object value;
                if (m_Changes.TryGetValue(prop, out value))
                    return value;

                // Properties with no pending change read through to the source, so later source
                // updates still show.
                return prop.Get(m_Source);
            }

            //------------------------------------------------------------------------------

            Boolean IPropertyDefinitionOverride.HasDefaultValue(PropertyDefinitionBase prop)
            {
                Boolean sourceHasDefault = prop.HasDefaultValue(m_Source);
                Object value;
                if (m_Changes.TryGetValue(prop, out value))
                {
                    // A property counts as default only when the source is not already default and
                    // the override equals the default value.
                    if (sourceHasDefault)
                        // The default property value within the source and overrides shouldn't be mixed.
                        return false;
                    else
                        return Object.Equals(value, prop.DefaultValue);
                }
                else
                    return sourceHasDefault;
            }

            //------------------------------------------------------------------------------

            Boolean IPropertyDefinitionOverride.TryGetNonDefaultValue(PropertyDefinitionBase prop, out Object value)
            {
                Boolean sourceHasDefault = prop.HasDefaultValue(m_Source);
                // This check is the negation of the one in HasDefaultValue: an override is
                // reported as non-default when the source holds the default or the override
                // differs from the default value.
                if (m_Changes.TryGetValue(prop, out value))
                {
                    if (sourceHasDefault)
                        // The default property value within the source and overrides shouldn't be mixed.
                        return true;
                    else
                        return !Object.Equals(value, prop.DefaultValue);
                }
                else
                    return !sourceHasDefault;
            }

            //------------------------------------------------------------------------------

            Boolean IPropertyDefinitionOverride.IsDefinedFor(PropertyDefinitionBase prop)
            {
                return prop.IsDefinedFor(m_Source);
            }

            //------------------------------------------------------------------------------

            void IPropertyDefinitionOverride.Refresh()
            {
                // Actually there's no need to refresh any nested objects because they are not overridden at the moment.
            }

            //------------------------------------------------------------------------------

            void IPropertyDefinitionOverride.Set(PropertyDefinitionBase prop, Object value)
            {
                Object sourceValue;
                // On the first edit of a property the value is always stored, even if it equals
                // the source value. On later edits the entry is dropped once the value matches the
                // source again.
                if (m_Changes.TryGetValue(prop, out sourceValue))
                {
                    if (Object.Equals(prop.Get(m_Source), value))
                        m_Changes.Remove(prop);
                    else
                        m_Changes[prop] = value;
                }
                else
                {
                    m_Changes.Add(prop, value);
                }

                // HasChanges must be updated before the property notification, so listeners
                // reacting to the property already see the right flag.
                this.HasChanges = m_Changes.Count > 0;
                RaisePropertyChanged(prop.Name);
            }

            //=========================================================================================

            void IDisposable.Dispose()
            {
                if (m_SourceSubscription != null)
                {
                    m_SourceSubscription.Dispose();
                    m_SourceSubscription = null;
                }
                // Once disposed, the source is gone, and any Get call that falls through to the
                // source loses it.
                m_Source = null;
            }

            //=========================================================================================

            public void ResetChanges()
            {
                // The keys are copied to an array because entries are removed inside the loop.
                // Each removal raises a notification so the binding shows the source value again.
                foreach (PropertyDefinitionBase propDef in m_Changes.Keys.ToArray())
                {
                    m_Changes.Remove(propDef);
                    RaisePropertyChanged(propDef.Name);
                }
                // After the loop the map is empty, so this always clears HasChanges.
                this.HasChanges = m_Changes.Count > 0;
            }
        }

        //=========================================================================================

        private LookupBase m_Lookup;
        private ParentInfo m_ParentInfo;

        //=========================================================================================

        public Byte Id
        {
            get { return BacnetNotificationClassProperties.ClassIdProperty.Get(WrappedItem); }
            set { BacnetNotificationClassProperties.ClassIdProperty.Set(WrappedItem, value); }
        }

        //------------------------------------------------------------------------------

        public String ObjectName
        {
            get { return BacnetNotificationClassProperties.ObjectNameProperty.Get(WrappedItem); }
            set { BacnetNotificationClassProperties.ObjectNameProperty.Set(WrappedItem, value); }
        }

        //------------------------------------------------------------------------------

        public Byte NormalPriority
        {
            get { return BacnetNotificationClassProperties.NormalPriorityProperty.Get(WrappedItem); }
            set { BacnetNotificationClassProperties.NormalPriorityProperty.Set(WrappedItem, value); }
        }

        //------------------------------------------------------------------------------

        public Byte OffNormalPriority
        {
            get { return BacnetNotificationClassProperties.OffNormalPriorityProperty.Get(WrappedItem); }
            set { BacnetNotificationClassProperties.OffNormalPriorityProperty.Set(WrappedItem, value); }
        }

        //------------------------------------------------------------------------------

        IParentInfo<object> IChild<object>.ParentInfo
        {
            get { return m_ParentInfo; }
        }

        //------------------------------------------------------------------------------

        public Boolean HasChanges
        {
            get { return WrappedItem.HasChanges; }
        }

        //------------------------------------------------------------------------------

        public Boolean IsNew { get; set; }


        //=========================================================================================

        public BacnetNotificationClassView(BacnetNotificationClass wrappedItem)
            : base("NOTIFICATION_CLASSES_EDITOR", new NotificationClassPrototype(wrappedItem))
        {
            m_ParentInfo = new ParentInfo();
            m_Lookup = GlobalContext.LookupManager.GetLookup(this, true);
            // Selection publishes both the prototype and this view under the ISelectable key.
            m_Lookup.SetValue(nameof(ISelectable), new Object[] { WrappedItem, this });
            ContextsList.Add(this);
        }

        //=========================================================================================

        protected override void OnWrappedItemPropertyChanged(String propertyName)
        {
            // These notifications come from the prototype, either forwarded from the source or
            // raised by overrides. They are mapped to this view's own property names.
            if (propertyName.Equals(nameof(HasChanges)))
                RaisePropertyChanged(nameof(HasChanges));

            if (propertyName.Equals(BacnetNotificationClassProperties.ClassIdProperty.Name))
                RaisePropertyChanged(nameof(Id));

            if (propertyName.Equals(BacnetNotificationClassProperties.ObjectNameProperty.Name))
                RaisePropertyChanged(nameof(ObjectName));

            if (propertyName.Equals(BacnetNotificationClassProperties.NormalPriorityProperty.Name))
                RaisePropertyChanged(nameof(NormalPriority));

            if (propertyName.Equals(BacnetNotificationClassProperties.OffNormalPriorityProperty.Name))
                RaisePropertyChanged(nameof(OffNormalPriority));
        }

        //------------------------------------------------------------------------------

        protected override void OnSelected()
        {
            if (m_Lookup == null)
                return;

            // Add the client lookup to the shared lookup's hierarchy.
            var sharedContext = this.GetPredecessor<BacnetNotificationClassesEditor>();
            if (sharedContext == null)
                return;

            var lookup = GlobalContext.LookupManager.GetLookup(sharedContext, true);
            if (lookup == null)
                return;

            lookup.AddChild(m_Lookup);
        }

        //------------------------------------------------------------------------------

        protected override void OnDeselected()
        {
            if (m_Lookup == null)
                return;

            // Remove the client lookup from the shared lookup's hierarchy.
            var sharedContext = this.GetPredecessor<BacnetNotificationClassesEditor>();
            if (sharedContext == null)
                return;

            var lookup = GlobalContext.LookupManager.GetLookup(sharedContext, true);
            if (lookup == null)
                return;

            lookup.RemoveChild(m_Lookup);
        }

        //------------------------------------------------------------------------------

        void IDeletable.Delete()
        {
            // Deletion is handed to the owning editor. A row with no editor ancestor is silently
            // not deleted.
            var sharedContext = this.GetPredecessor<BacnetNotificationClassesEditor>();
            if (sharedContext != null)
                sharedContext.Delete(this);
        }

        //------------------------------------------------------------------------------

        Boolean IDeletable.CanDelete()
        {
            // Deleting is allowed only in the default editing mode.
            return EditingModes.Default.IsCurrent();
        }

        //=========================================================================================

        internal void DiscardChanges()
        {
            WrappedItem.ResetChanges();
        }

        //------------------------------------------------------------------------------

        public BacnetNotificationClass GetUpdatedModel()
        {
            // With no edits the original source instance is returned, not a copy. Callers can
            // compare by reference to spot unchanged rows.
            if (!WrappedItem.HasChanges)
                return WrappedItem.Source;

            // The copy is a new instance taken from the prototype, so it holds the source values
            // merged with the overrides.
            var result = new BacnetNotificationClass();
            Factory.Current.DeepInto(WrappedItem, result);
            return result;
        }

        //------------------------------------------------------------------------------

        public Boolean CheckChanges()
        {
            return WrappedItem.HasChanges;
        }
    }

    //=========================================================================================

    internal class BacnetNotificationClassesEditorDataGridRules
    {
        //=========================================================================================

        private static Func<Object, (T value, bool isValid)> Cast<T, TTarget>(Func<TTarget, T> valueGetter)
        {
            return x =>
            {
                // Rows that are not of the target type give (default, false), so sorting and
                // filtering can skip them instead of failing.
                if (x is TTarget castedItem)
                    return (valueGetter(castedItem), true);
                else
                    return (default(T), false);
            };
        }

        //=========================================================================================

        private static UInt32 GetWeight(Object x)
        {
            // Items that are not notification class rows get weight 0 and sort before every row,
            // including class id 0.
            var notificationVm = x as BacnetNotificationClassView;
            if (notificationVm == null)
                return 0;

            return notificationVm.Id;
        }

        //=========================================================================================

        [ItemDefinition]
        [Definition(typeof(BacnetNotificationClassesEditor))]
        private readonly static IDefinitionChunk m_Rules = new EnumeratedSimpleDataGridRulesGenerator
        {
            Rules = (target) => new SimpleDataGridColumnRules[]
            {
                new ResourceColumnDataGridRules("BacnetNotificationClassesEditor_Id")
                {
                    // The higher Priority value places the Id column ahead of ObjectName at 900.
                    Priority = 1000,
                    ComparisonKey = Tuple.Create("@Id"),
                    Sort = Sort.Create(Cast<Byte, BacnetNotificationClassView>(x => x.Id)),
                    Filter = EqualFilter.Create(Cast<Byte, BacnetNotificationClassView>(x => x.Id))
                },
                new ResourceColumnDataGridRules("BacnetNotificationClassesEditor_ObjectName")
                {
                    Priority = 900,
                    ComparisonKey = Tuple.Create("@ObjectName"),
                    Sort = new NameStringSort(Cast<String, BacnetNotificationClassView>(x => x.ObjectName)),
                    Filter = ContainFilter.Create(Cast<String, BacnetNotificationClassView>(x => x.ObjectName))
                },
            }
        };

        //=========================================================================================

        [ItemDefinition]
        [Definition(typeof(Type))]
        private readonly static MetadataDefinition m_BacnetNotificationClassesEditorMetadata =
            MetadataDefinition.Create(
                typeof(BacnetNotificationClassesEditor),
                MetadataProperties.Sort,
                new SortBase[] { new Sort<UInt32>(x => (GetWeight(x), true)) { SortOrder = 1, SortDirection = System.ComponentModel.ListSortDirection.Ascending } });
    }
}
