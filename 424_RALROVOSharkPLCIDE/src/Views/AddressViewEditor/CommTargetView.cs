/*
 * Maintains the view model for a data block row's communication target, which is either a device
 * reference or a serial byte address. For whichever kind is current, it builds a property-grid
 * editor lazily. It watches the row's CommTarget and, for device targets, the referenced device.
 * Each change is turned into notifications for Value, IsResolved and IsEnabled.
 * m_InternalTargetType records which kind of editor exists, so the editor is rebuilt only when the
 * kind switches. Dispose releases both subscriptions and resets the editor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.ModelAddressView.DataModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using static RALROVO.SharkPLC.IDE.Definitions.View.PropertyGridRules;
using RALROVO.SharkPLC.IDE.Views.AddressViewEditor.DataBlocks;
using RALROVO.SharkPLC.IDE.Views.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Views.AddressViewEditor
{
    public class CommTargetView : ViewModelBase, IDisposable
    {
        /// <summary>
        /// Kind for which the current editor was built, compared by IsDifferentType on each
        /// CommTarget change.
        /// </summary>
        TargetType m_InternalTargetType;

        DataBlockView m_RowView;

        /// <summary>
        /// Lazy, so the editor is generated on the first read of ValueEditor; null when the target
        /// kind has no editor.
        /// </summary>
        Lazy<IViewModel> m_ValueEditor;

        /// <summary>
        /// Row subscription held for the object's lifetime, released only in Dispose.
        /// </summary>
        IDisposable m_CommTargetChangedSubscription;
        /// <summary>
        /// Device subscription, replaced whenever the device reference or its resolution changes.
        /// </summary>
        IDisposable m_CommTargetDeviceSubscription;

        public IEnumerable<ItemReference> AvailableDevices
        {
            get
            {
                // Returns null when the row has no DataBlocksView ancestor; the device
                // OptionGenerator turns that into an empty option list.
                var dataBlocksView = m_RowView.GetPredecessor<DataBlocksView>();
                if (dataBlocksView == null)
                    return null;

                // Offers only direct children of the channel that are "device" items whose role is
                // DeviceRole.Data.
                return dataBlocksView.Channel.Children.OfType<Item>().Where(
                    e => e.IsItem("device") &&
                         DeviceProperties.DeviceRoleProperty.Get(e) == DeviceRole.Data).Select(e => e.GetRef());
            }
        }

        /// <summary>
        /// Null for serial or any other non-device target.
        /// </summary>
        ItemReference DeviceRefOrNull =>
            (m_RowView.CommTarget as DeviceCommTarget)?.DeviceRef;

        public bool IsResolved => DeviceRefOrNull?.IsResolved == true;

        /// <summary>
        /// Falls back to true when there is no device reference or no element, so non-device rows
        /// read as enabled.
        /// </summary>
        public bool IsEnabled => DeviceRefOrNull?.GetElementSafe()?.Get(ItemProperties.EnabledProperty) ?? true;

        public string Value => m_RowView.CommTarget.DisplayValue;

        public bool IsMissingValue
        {
            get
            {
                switch (m_RowView.CommTarget)
                {
                    case DeviceCommTarget target:
                        // A device target counts as missing when its reference is null or not yet
                        // resolved.
                        return target.DeviceRef == null || !target.DeviceRef.IsResolved;
                    case SerialCommTarget target:
                        return !target.Address.HasValue;
                    default:
                        // Any target that is neither device nor serial is reported as missing.
                        return true;
                }
            }
        }

        public IViewModel ValueEditor => m_ValueEditor?.Value;
        
        public CommTargetView(DataBlockView rowView)
        {
            m_RowView = rowView;

            m_CommTargetChangedSubscription = m_RowView.AddPropertyChangedHandler(view =>
            {
                // The editor is rebuilt only when the target kind switches between device and
                // serial. A new target of the same kind keeps the editor, and a new device gets the
                // device handlers.
                if (IsDifferentType(view.CommTarget))
                    RefreshView(view);
                else if (view.CommTarget is DeviceCommTarget)
                    UpdateDeviceSubscription(DeviceRefOrNull);

                // Value is raised on every CommTarget change, whichever branch ran above.
                RaisePropertyChanged(nameof(Value));
            }, nameof(m_RowView.CommTarget));

            // Builds the editor and device handlers for the starting target.
            RefreshView(m_RowView);
        }

        void RefreshView(DataBlockView view)
        {
            // Drops handlers of the previous device first; the serial branch creates none to
            // replace them.
            m_CommTargetDeviceSubscription?.Dispose();
            ResetValueEditor();

            var commTarget = view.CommTarget;
            switch (commTarget)
            {
                case DeviceCommTarget _:
                    m_InternalTargetType = TargetType.Device;

                    m_ValueEditor = new Lazy<IViewModel>(() =>
                    {
                        // The getter wraps the current reference in an ItemView. The setter
                        // replaces the whole CommTarget, which re-enters the row handler: the kind
                        // is unchanged, so only the device subscription is renewed.
                        return m_RowView.GenerateSingle(
                            m_RowView,
                            "Temporary.CommTarget.Device",
                            target => new ItemView(DeviceRefOrNull),
                            (target, val) =>
                            {
                                target.CommTarget = new DeviceCommTarget(val.WrappedItem);
                            },
                            null,
                            PropertyFlags.SortedListItem | PropertyFlags.IsBrowsable | PropertyFlags.HasStandardValuesExclusive,
                            new SimplePropertyGridRules<ItemView>
                            {
                                View = new EnumeratedPropertyViewWrapper<ItemView>(new SimplePropertyView<ItemView>()),
                                OptionGenerator = _ => AvailableDevices?.Select(e => new ItemView(e)) ?? Enumerable.Empty<ItemView>()
                            },
                            new CommonWrappingRules<object>());
                    });

                    // Subscribes straight away rather than inside the lazy factory, so device
                    // notifications flow even if the editor is never opened.
                    UpdateDeviceSubscription(DeviceRefOrNull);
                    break;
                case SerialCommTarget _:
                    m_InternalTargetType = TargetType.Serial;

                    m_ValueEditor = new Lazy<IViewModel>(() =>
                    {
                        return m_RowView.GenerateSingle(
                            m_RowView,
                            "Temporary.CommTarget.Serial",
                            target => ((SerialCommTarget)target.CommTarget).Address,
                            (target, value) =>
                            {
                                // A cleared (null) value is ignored, so the previous address stays
                                // in place.
                                if (value.HasValue)
                                    target.CommTarget = new SerialCommTarget(value);
                            },
                            null,
                            PropertyFlags.SortedListItem | PropertyFlags.IsBrowsable | PropertyFlags.HasStandardValuesExclusive,
                            new SimplePropertyGridRules<byte?>
                            {
                                View = new ValidatedPropertyViewWrapper<byte?>(new SimplePropertyView<byte?>()),
                                Validation = (target, value) =>
                                {
                                    // For a byte? this rejects only 0. For example, entering 0
                                    // yields "Minimum value is 1.", while null passes validation.
                                    if (value.HasValue && value <= 0)
                                        return new Exception(
                                            SH.Format(GT._("Minimum value is {0}."), 1));

                                    return null;
                                }
                            },
                            new CommonWrappingRules<object>());
                    });
                    break;
                default:
                    // Any other target kind leaves no editor, so ValueEditor stays null.
                    m_InternalTargetType = TargetType.Unknown;
                    m_ValueEditor = null;
                    return;
            }
        }

        /// <summary>
        /// Example: a serial target replaced by another serial target returns false, so the
        /// existing editor is kept.
        /// </summary>
        bool IsDifferentType(ICommTarget commTarget)
        {
            switch (commTarget)
            {
                case DeviceCommTarget _:
                    return m_InternalTargetType != TargetType.Device;
                case SerialCommTarget _:
                    return m_InternalTargetType != TargetType.Serial;
                default:
                    return m_InternalTargetType != TargetType.Unknown;
            }
        }

        void UpdateDeviceSubscription(ItemReference devRef)
        {
            // Disposing first keeps at most one set of device handlers alive.
            m_CommTargetDeviceSubscription?.Dispose();

            if (devRef == null)
                return;

            // When the reference's resolution changes, this notifies and then re-subscribes.
            // Re-subscribing disposes this handler and rebuilds it, so a newly available or lost
            // Element is picked up.
            var deviceRefSub = devRef.AddPropertyChangedHandler(_ =>
            {
                RaisePropertyChanged(nameof(Value));
                RaisePropertyChanged(nameof(IsResolved));

                UpdateDeviceSubscription(devRef);
            }, nameof(IsResolved));

            var device = devRef.Element;
            if (device != null)
            {
                // When resolved, the handlers also follow the device's Name and Enabled
                // properties. The compound disposable releases both handlers together.
                m_CommTargetDeviceSubscription = CompoundDisposable.Create(
                    device.AddPropertyChangedHandler(_ =>
                    {
                        RaisePropertyChanged(nameof(Value));
                        RaisePropertyChanged(nameof(IsResolved));
                        RaisePropertyChanged(nameof(IsEnabled));
                    }, ItemProperties.NameProperty.Name, ItemProperties.EnabledProperty.Name),
                    deviceRefSub);
                return;
            }

            // When unresolved, only the reference handler is kept, waiting for resolution.
            m_CommTargetDeviceSubscription = deviceRefSub;
        }

        public void Dispose()
        {
            m_CommTargetChangedSubscription?.Dispose();
            m_CommTargetDeviceSubscription?.Dispose();
            // Resetting the editor detaches its rules and target from this row.
            ResetValueEditor();
        }

        void ResetValueEditor()
        {
            // Only the two editor types built in RefreshView are reset; any other value, including
            // null, is left as is.
            switch (ValueEditor)
            {
                case AggregablePropertyView<byte?> aggByteView:
                    aggByteView.ResetRulesAndTarget();
                    break;
                case AggregablePropertyView<ItemView> aggItemView:
                    aggItemView.ResetRulesAndTarget();
                    break;
            }
        }
       
    }
}
