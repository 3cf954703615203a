/*
 * Provides view models for two cases: an item that failed to load, and one group parameter shown
 * for a group or a data point. GroupPropertyValueView resolves the owning group: the item itself,
 * or a data point's referenced group whose name matches. It shows the parameter's value and an
 * editor, or a "-" placeholder when no group parameters exist or a write-only view meets a group
 * that is not WriteOnly. A subscription on the parameter's name, rebuilt whenever a data point
 * changes group, keeps Value and ValueEditor refreshed.
 */
using System;
using System.Windows;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Views
{
    public class DocumentLoadExceptionView : ModelViewModel<object>, IActivable
    {
        /// <summary>
        /// Reads the exception stored on the wrapped item under LoadExceptionProperty.
        /// </summary>
        public Exception Exception
        {
            get { return WrappedItem.Get(Definitions.ItemProperties.LoadExceptionProperty); }
        }

        public DocumentLoadExceptionView(object item)
            : base("error", item)
        {
            
        }
    }

    public static class GroupPropertyValueView
    {
        /// <summary>
        /// Builds GroupPropertyValueView&lt;T&gt; with T set to the property's value type.
        /// Activator matches the constructor against the arguments, so o must be an Item and
        /// property a PropertyDefinitionBase&lt;T&gt;, or CreateInstance throws.
        /// </summary>
        public static IViewModel Create(object o, PropertyDefinitionBase property, bool isWriteOnly)
        {
            return Activator.CreateInstance(typeof(GroupPropertyValueView<>).MakeGenericType(property.PropertyValueType),
                                            o, property, isWriteOnly) as IViewModel;
        }
    }

    public class GroupPropertyValueView<T> : ModelViewModel<Item>
    {
        private IDisposable m_ValueSubscription;
        private bool m_IsWriteOnly;

        public PropertyDefinitionBase<T> Property { get; private set; }

        /// <summary>
        /// The subscription listens only for changes to this one property on the group parameters.
        /// When there is no group yet, it stays null.
        /// </summary>
        public GroupPropertyValueView(Item wrappedItem, PropertyDefinitionBase<T> property, bool IsWriteOnlyProperty)
            : base("", wrappedItem)
        {
            Property = property;
            m_IsWriteOnly = IsWriteOnlyProperty;
            GroupParameters parameters = GroupParameters;
            m_ValueSubscription = parameters == null
                                      ? null
                                      : parameters.AddPropertyChangedHandler(x => RefreshView(), new[] { Property.Name });
        }

        /// <summary>
        /// A "group" item is its own group. A "datapoint" item resolves to its referenced group
        /// only if that group's name equals the stored group name ignoring case; for example,
        /// "Pumps" matches "pumps". Any other case gives null.
        /// </summary>
        public Item Group
        {
            get
            {
                if (WrappedItem.IsItem("group"))
                {
                    return WrappedItem;
                }
                if (WrappedItem.IsItem("datapoint"))
                {
                    Item group = WrappedItem.Get(DataPointProperties.GroupReferenceProperty).Target as Item;
                    string groupName = WrappedItem.Get(DataPointProperties.GroupProperty);
                    if (group != null && group.GetName().Equals(groupName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return group;
                    }
                }
                return null;
            }
        }

        public GroupParameters GroupParameters
        {
            get
            {
                Item group = Group;
                if (group == null)
                {
                    return null;
                }
                return group.Get(DataPointProperties.GroupParameters);
            }
        }

        public GroupTypeEnum? GroupType
        {
            get
            {
                Item group = Group;
                if (group == null)
                {
                    return null;
                }
                return group.Get(DataPointProperties.GroupTypeProperty);
            }
        }

        public object Value
        {
            get
            {
                GroupParameters parameters = GroupParameters;
                // A write-only view shows a value only when the group's type is WriteOnly.
                // Otherwise it falls back to the undefined placeholder.
                if (parameters == null || (m_IsWriteOnly && GroupType.Value != GroupTypeEnum.WriteOnly))
                {
                    return UndefinedValueView.Instance.Value;
                }
                return Property.Get(parameters);
            }
            set { Property.Set(GroupParameters, value); }
        }

        public IViewModel ValueEditor
        {
            get
            {
                GroupParameters parameters = GroupParameters;
                if (parameters == null || (m_IsWriteOnly && GroupType.GetValueOrDefault() != GroupTypeEnum.WriteOnly))
                {
                    return UndefinedValueView.Instance.ValueEditor;
                }
                // Generates a grid editor for this single property, with the group parameters as
                // both owner and target.
                return SimplePropertyGrid.GenerateSingle(parameters, parameters, (PropertyDefinitionBase)Property);
            }
        }

        /// <summary>
        /// GroupType changes matter only to write-only views, since they decide whether the
        /// placeholder shows.
        /// </summary>
        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            if (m_IsWriteOnly && propertyName == DataPointProperties.GroupTypeProperty.Name)
            {
                RefreshView();
            }
            // When a data point moves to another group, the old subscription points at stale
            // parameters. It is disposed, and the new group's parameters are subscribed before
            // refreshing.
            if (WrappedItem.IsItem("datapoint") && propertyName == DataPointProperties.GroupProperty.Name)
            {
                if (m_ValueSubscription != null)
                {
                    m_ValueSubscription.Dispose();
                }
                GroupParameters parameters = GroupParameters;
                m_ValueSubscription = parameters == null
                                          ? null
                                          : parameters.AddPropertyChangedHandler(x => RefreshView(), new[] { Property.Name });
                RefreshView();
            }
        }

        /// <summary>
        /// Notifies both properties, since both depend on the same group parameters and type.
        /// </summary>
        private void RefreshView()
        {
            RaisePropertyChanged("Value");
            RaisePropertyChanged("ValueEditor");
        }
    }
}
