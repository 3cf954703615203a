/*
 * Adds Daikin ITC columns to the hardware editor's data grid: address, property kind and status
 * kind. The columns appear only when the editor's channel uses the Daikin ITC communication
 * protocol. GenerateDaikinItcColumnRules checks the editor's channel and then builds one column
 * rule per entry of m_Properties through CreateColumnRules. The address column edits a temporary
 * string property that converts the byte address to and from text. The two kind columns use
 * ItcVariableKindValueView, which follows the data point's group and enables only the kind that
 * matches the group type.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions.Events;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Filtering;
using RALROVO.ApplicationModel.View.Sorting;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.ExecutableImage.Net.DaikinITc.Communications.Drivers.Client.Daikin;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Views;
using RALROVO.SharkPLC.IDE.Views.HwEditor;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    internal static partial class DataGridRulesHwEditorDaikinItc
    {
        public static class VirtualProperties
        {
            /// <summary>
            /// Subscribes to the application-wide property-changed event. The filter passes only
            /// changes of the Daikin ITC address on senders that can raise notifications. The
            /// handler then raises a change for the temporary address-string name, so anything
            /// bound to the text form refreshes. PublisherThread runs the handler on the thread
            /// that published the event.
            /// </summary>
            static VirtualProperties()
            {
                s_PropertyChangedSubscription = ApplicationEvents.PropertyChangedEvent.Subscribe((value) =>
                {
                    ((IExposedChangedNotificationMethod)value.Item1).RaisePropertyChanged(AddressStringProperty.Name);
                },
                Microsoft.Practices.Composite.Presentation.Events.ThreadOption.PublisherThread,
                (value) => (value.Item2 == DaikinItcDataPointParameters.Address && value.Item1 is IExposedChangedNotificationMethod));
            }

            /// <summary>
            /// Keeps the subscription token referenced for the lifetime of the type; nothing here
            /// disposes it.
            /// </summary>
            private static readonly IDisposable s_PropertyChangedSubscription;

            /// <summary>
            /// Text view of the address: the getter formats the stored byte with StringFromAddress,
            /// and the setter parses through SetAddress. Its name is "Temporary." followed by the
            /// real address property's name.
            /// </summary>
            public readonly static TemporaryPropertyDefinition<String, Object> AddressStringProperty = new TemporaryPropertyDefinition<string, object>("Temporary." + DaikinItcDataPointParameters.Address.Name,
                                                            target => ItcVariableAddress.StringFromAddress(DaikinItcDataPointParameters.Address.Get(target)),
                                                            SetAddress);

            /// <summary>
            /// Writes the byte only after TryGetAddress succeeds. Otherwise it throws with a
            /// localized message giving the expected pattern and leaves the stored address
            /// unchanged.
            /// </summary>
            private static void SetAddress(Object target, String value)
            {
                Byte address;
                if (!ItcVariableAddress.TryGetAddress(value, out address))
                    throw new Exception(GT._("[1-2]:[0-4]-[00-15] is expected"));

                DaikinItcDataPointParameters.Address.Set(target, address);
            }
        }

        /// <summary>
        /// Order here is column order: the first entry gets priority 500, the next 490, then 480.
        /// </summary>
        private static readonly PropertyDefinitionBase[] m_Properties = new PropertyDefinitionBase[]
        {
            DaikinItcDataPointParameters.Address,
            DaikinItcDataPointParameters.PropertyKind,
            DaikinItcDataPointParameters.StatusKind
        };

        /// <summary>
        /// Returns no columns when the target is not a HwEditor, when it has no root node, when no
        /// "channel" element is found, or when the channel's protocol key differs from
        /// DaikinItcProtocol.Key.
        /// </summary>
        private static IEnumerable<SimpleDataGridColumnRules> GenerateDaikinItcColumnRules(Object target)
        {
            var editor = target as Views.HwEditor.HwEditor;
            if (editor != null && editor.RootNode != null)
            {
                var channelelem = editor.RootNode.ParentsAndSelfFirstOrDefault("channel");
                if (channelelem != null && ChannelProperties.CommunicationProtocol.Get(channelelem) == DaikinItcProtocol.Key)
                {
                    // The counter is shared by reference across the CreateColumnRules calls, and
                    // ToArray runs them once, here. A lazy sequence enumerated twice would keep
                    // lowering it past 480.
                    var priorityCounter = 500;
                    return m_Properties
                            .Select(property => CreateColumnRules(property, ref priorityCounter))
                            .ToArray();
                }
            }

            return Enumerable.Empty<SimpleDataGridColumnRules>();
        }

        /// <summary>
        /// Finds the group type through the row's data point. The point must have the Data role,
        /// and its group reference must target an Item named "group". It returns true for
        /// PropertyKind only on Property groups and for StatusKind only on Status groups. Any other
        /// property throws. The out dataPoint is set even when the result is false, and may be
        /// null.
        /// </summary>
        private static Boolean IsRelevantPropertyVariableKindProeperty(PropertyDefinitionBase property, object rowModel, out Item dataPoint)
        {
            ItcGroupType? groupType = null;
            dataPoint = DataGridRulesHwEditorGeneric.GetDataPoint(rowModel);
            if (dataPoint != null && DataPointProperties.RoleProperty.Get(dataPoint) == DataPointRole.Data)
            {
                var groupReference = DataPointProperties.GroupReferenceProperty.Get(dataPoint);
                if (groupReference.Target is Item groupElement && groupElement.IsItem("group"))
                {
                    var groupParameters = DataPointProperties.GroupParameters.Get(groupElement);
                    groupType = DaikinItcGroupParameters.GroupType.Get(groupParameters);
                }
            }

            if (property == DaikinItcDataPointParameters.PropertyKind)
                return groupType == ItcGroupType.Property;
            if (property == DaikinItcDataPointParameters.StatusKind)
                return groupType == ItcGroupType.Status;

            throw new NotImplementedException("Unknown property " + property.Name);
        }

        /// <summary>
        /// Starts every part as null, lets the property-specific branches fill some, then falls
        /// back to the generic helpers with ?? for the rest. Sort is never set earlier, so every
        /// column gets the generic sort.
        /// </summary>
        private static SimpleDataGridColumnRules CreateColumnRules(PropertyDefinitionBase property, ref int priorityCounter)
        {
            Func<object, Object, IViewModel> cellViewGenerator = null;
            FilterBase filter = null;
            SortBase sort = null;
            Func<Object, String> cellStringFormat = null;

            if (property.Equals(DaikinItcDataPointParameters.PropertyKind)
                || property.Equals(DaikinItcDataPointParameters.StatusKind))
            {
                // Shows the kind editor only for Data-role data points whose parameters define
                // this property; every other row gets the shared undefined placeholder.
                cellViewGenerator = (rowModel, rowView) =>
                {
                    var dataPoint = DataGridRulesHwEditorGeneric.GetDataPoint(rowModel);
                    if (dataPoint != null && DataPointProperties.RoleProperty.Get(dataPoint) == DataPointRole.Data)
                    {
                        var parameters = DataPointProperties.DataPointParameters.Get(dataPoint);
                        if (parameters != null && property.IsDefinedFor(parameters))
                            return new ItcVariableKindValueView(dataPoint, property);
                    }
                    return UndefinedValueView.Instance;
                };
                var genericFormatter = DataGridRulesHwEditorGeneric.ParametersHelpers.CreateCellStringFormatter(property, DataPointRole.Data);
                // Gives null text for rows whose group type does not match, so a Status-group row
                // shows no property-kind text and the reverse.
                cellStringFormat = (rowModel) => IsRelevantPropertyVariableKindProeperty(property, rowModel, out var dataPoint) ? genericFormatter(rowModel) : null;
            }
            // Filter, text and cell editor all go through the string form, so users filter and
            // type addresses as text. Sort still falls back to the raw property and orders by byte
            // value.
            if (property.Equals(DaikinItcDataPointParameters.Address))
            {
                filter = DataGridRulesHwEditorGeneric.ParametersHelpers.CreateFilter(VirtualProperties.AddressStringProperty, DataPointRole.Data);
                cellStringFormat = DataGridRulesHwEditorGeneric.ParametersHelpers.CreateCellStringFormatter(VirtualProperties.AddressStringProperty, DataPointRole.Data);
                cellViewGenerator = (rowModel, rowView) =>
                                    DataGridRulesHwEditorGeneric.ParametersHelpers.CreateValueView(rowModel, VirtualProperties.AddressStringProperty, DataPointRole.Data);
            }
            filter = filter ?? DataGridRulesHwEditorGeneric.ParametersHelpers.CreateFilter(property, DataPointRole.Data);
            sort = sort ?? DataGridRulesHwEditorGeneric.ParametersHelpers.CreateSort(property, DataPointRole.Data);
            cellStringFormat = cellStringFormat ?? DataGridRulesHwEditorGeneric.ParametersHelpers.CreateCellStringFormatter(property, DataPointRole.Data);

            var result = new ResourceColumnDataGridRules("HwEditor_Value")
            {
                Filter = filter,
                Sort = sort,
                ComparisonKey = Tuple.Create(property.Name),
                HeaderGenerator = () => (MetadataProperties.DisplayName.Get(property) ?? property.ShortName),
                CellViewGenerator = cellViewGenerator,
                Priority = priorityCounter,
                CellStringFormat = cellStringFormat
            };

            // Lowers the priority only after it has been assigned, so the next column ranks 10
            // below this one.
            priorityCounter -= 10;
            return result;
        }

        /// <summary>
        /// Registered as a definition chunk for HwEditor. Rules are regenerated according to the
        /// sensitivity built by CreateOnProtocolChangedSensitivity.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(Views.HwEditor.HwEditor))]
        private static IDefinitionChunk m_HwEditorRules =
          new EnumeratedSimpleDataGridRulesGenerator()
          {
              Rules = GenerateDaikinItcColumnRules,
              Sensitivity = DataGridRulesHwEditorGeneric.CreateOnProtocolChangedSensitivity,
          };
    }

    /// <summary>
    /// Cell view model for one kind column of one data point. The constructor stores the inputs,
    /// subscribes, then computes HasValue. The creator owns disposal of the change handlers.
    /// </summary>
    public class ItcVariableKindValueView : ViewModelBase, IDisposable
    {
        public ItcVariableKindValueView(Item dataPoint, PropertyDefinitionBase property)
        {
            m_DataPoint = dataPoint;
            m_Parameters = DataPointProperties.DataPointParameters.Get(dataPoint);
            Property = property;

            InitializeSubscribtion();
            RefreshValues();
        }

        public Boolean HasValue
        {
            get { return m_HasValue; }
            set { DoPropertyChange(ref m_HasValue, "HasValue", value); }
        }

        public Object Value
        {
            // While HasValue is false, reads return the undefined placeholder's value and writes
            // are dropped.
            get { return HasValue ? Property.Get(m_Parameters) : UndefinedValueView.Instance.Value; }
            set
            {
                if (HasValue)
                    Property.Set(m_Parameters, value);
            }
        }

        public IViewModel ValueEditor
        {
            get
            {
                if (HasValue)
                {
                    // Builds a new single-property editor on each read.
                    return RALROVO.ApplicationModel.View.SimplePropertyGrid.SimplePropertyGrid.GenerateSingle(m_DataPoint, m_Parameters, Property);
                }
                else
                    return UndefinedValueView.Instance.ValueEditor;
            }
        }

        public PropertyDefinitionBase Property { get; private set; }

        /// <summary>
        /// HasValue becomes false when there is no group or the group has no parameters. A Property
        /// group enables only PropertyKind, and a Status group enables only StatusKind. Any other
        /// group type throws NotImplementedException.
        /// </summary>
        private void RefreshValues()
        {
            var groupOfElement = GetGroup(m_DataPoint);
            var groupParameters = groupOfElement != null ? DataPointProperties.GroupParameters.Get(groupOfElement) : null;
            if (groupParameters == null)
            {
                HasValue = false;
                return;
            }

            var groupType = DaikinItcGroupParameters.GroupType.Get(groupParameters);
            switch (groupType)
            {
                case ItcGroupType.Property:
                    HasValue = DaikinItcDataPointParameters.PropertyKind.Equals(Property);
                    break;                   
                case ItcGroupType.Status:
                    HasValue = DaikinItcDataPointParameters.StatusKind.Equals(Property);
                    break;
                default:
                    throw new NotImplementedException(String.Format("Unsupported {0} {1}", nameof(ItcGroupType), groupType));
            }
        }

        /// <summary>
        /// A HasValue change alters what Value and ValueEditor return, so both are announced too.
        /// </summary>
        protected override void OnPropertyChanged(String propertyName)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == "HasValue")
            {
                this.RaisePropertyChanged("ValueEditor");
                this.RaisePropertyChanged("Value");
            }
        }

        /// <summary>
        /// Rebuilds all handlers after disposing the old set. A group-reference change refreshes
        /// and then re-runs this method, because the group-type handler must move to the new
        /// group's parameters. A group-type change only refreshes. A change of this property's
        /// value re-announces Value. Running this method from inside a handler disposes the set
        /// that holds that handler.
        /// </summary>
        private void InitializeSubscribtion()
        {
            if (m_Subscription != null)
                m_Subscription.Dispose();

            var subscriptions = new List<IDisposable>();
            subscriptions.Add(m_DataPoint.AddPropertyChangedHandler(_ =>
            {
                RefreshValues();
                InitializeSubscribtion();
            },
            DataPointProperties.GroupReferenceProperty.Name));

            var group = GetGroup(m_DataPoint);
            if (group != null)
            {
                var groupParameters = DataPointProperties.GroupParameters.Get(group);
                if (groupParameters != null)
                    subscriptions.Add(groupParameters.AddPropertyChangedHandler(_ => RefreshValues(),
                                                              DaikinItcGroupParameters.GroupType.Name));
            }

            subscriptions.Add(m_Parameters.AddPropertyChangedHandler(_ => this.RaisePropertyChanged("Value"),
                                                       this.Property.Name));

            m_Subscription = subscriptions.ToDisposable();
        }

        /// <summary>
        /// Throws for a null data point. Returns the referenced item only when it is a "group"
        /// item, otherwise null.
        /// </summary>
        private static Item GetGroup(Item dataPoint)
        {
            if (dataPoint == null)
                throw new ArgumentNullException(nameof(dataPoint));

            var groupReference = DataPointProperties.GroupReferenceProperty.Get(dataPoint);
            if (groupReference.Target is Item groupItem && groupItem.IsItem("group"))
                return groupItem;

            return null;
        }

        /// <summary>
        /// Clearing the field makes repeated calls harmless.
        /// </summary>
        public void Dispose()
        {
            if (m_Subscription != null)
            {
                m_Subscription.Dispose();
                m_Subscription = null;
            }
        }

        private Item m_DataPoint;
        /// <summary>
        /// Read once in the constructor; Value, ValueEditor and the value handler keep using this
        /// object.
        /// </summary>
        private DataPointParameters m_Parameters;
        private IDisposable m_Subscription;
        private Boolean m_HasValue;
    }
}
