/*
 * A property-grid view model for a K-bus assigned property: it builds one editor per field over
 * the PrototypeAssignableProperty objects in Targets. Each editor is created lazily the first time
 * its property is read. The editor captures the Targets array as it is at that moment, so Targets,
 * and TargetSource for channel checks, must be assigned before any editor property is read. Most
 * editors read and write through the KbusAssignablePropertyParameters held in each target's
 * AssignedParameters. The display name and read-only flag live on the target itself.
 */
using System;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.ApplicationModel.View;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.View;
using static RALROVO.SharkPLC.IDE.Definitions.View.PropertyGridRules;
using RALROVO.Core.Gettext;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Views
{
    /// <summary>
    /// Passes an empty string and null to the base view model. Through
    /// IAssignedPropertiesItemEditor it supplies both the editors and a factory for fresh K-bus
    /// parameter objects.
    /// </summary>
    public class AssignedPropertiesKbusItemEditor : ModelViewModel<PrototypeAssignableProperty>, IAssignedPropertiesItemEditor
    {
        /// <summary>
        /// Read by index alongside Targets during channel validation. Entry i is expected to
        /// describe target i, and the array must be at least as long as Targets, because the loop
        /// runs to Targets.Length.
        /// </summary>
        public object[] TargetSource
        {
            get;
            set;
        }

        /// <summary>
        /// Evaluated once, when each editor is first built. The channel validation lambda reads it
        /// again each time it runs, so a later reassignment is seen there but not by editors
        /// already created.
        /// </summary>
        public PrototypeAssignableProperty[] Targets
        {
            get;
            set;
        }

        /// <summary>
        /// Each Lazy holds a factory that runs only on the first read of its property, and only
        /// once. Building the editors is therefore deferred until Targets is known.
        /// </summary>
        public AssignedPropertiesKbusItemEditor() : base("", null)
        {
            m_PropertyName = new Lazy<ApplicationModel.IViewModel>(() => CreateUiFor_PropertyName());
            m_Channel = new Lazy<ApplicationModel.IViewModel>(() => CreateUiFor_Channel());
            m_Register = new Lazy<ApplicationModel.IViewModel>(() => CreateUiFor_Register());
            m_Offset = new Lazy<ApplicationModel.IViewModel>(() => CreateUiFor_Offset());
            m_ByteCount = new Lazy<ApplicationModel.IViewModel>(() => CreateUiFor_ByteCount());
            m_ShiftValue = new Lazy<ApplicationModel.IViewModel>(() => CreateUiFor_ShiftValue());
            m_ReadOnly = new Lazy<ApplicationModel.IViewModel>(() => CreateUiFor_ReadOnly());
        }

        /// <summary>
        /// Re-raises the wrapped item's change under the same property name, so bindings on this
        /// view model refresh when the underlying item changes.
        /// </summary>
        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            this.RaisePropertyChanged(propertyName);
        }

        /// <summary>
        /// Gives callers an empty K-bus parameter object to attach as a target's
        /// AssignedParameters. All getters and setters below except those for name and read-only
        /// cast AssignedParameters to this type.
        /// </summary>
        public ApplicationModel.Infrastructure.Document.Parameters CreateNewParameters()
        {
            return new KbusAssignablePropertyParameters();
        }

        private Lazy<ApplicationModel.IViewModel> m_PropertyName;
        /// <summary>
        /// The first read creates the editor through CreateUiFor_PropertyName. Later reads return
        /// the same instance.
        /// </summary>
        public ApplicationModel.IViewModel PropertyName
        {
            get
            {
                return m_PropertyName.Value;
            }
        }

        /// <summary>
        /// The getter prefers the user-entered name. When that name is null or "", it falls back to
        /// the DisplayName metadata of the underlying Property, then to that property's Name. For
        /// example, a property named "Speed" with no display metadata shows "Speed" until the user
        /// types a name. Entering "" stores an empty user name, so the fallback appears again.
        /// </summary>
        private ApplicationModel.IViewModel CreateUiFor_PropertyName()
        {
            return SimplePropertyGrid.GenerateSingle<object, PrototypeAssignableProperty, string>
                   (
                       context: null,
                       targets: Targets,
                       valueName: "value",
                       getValue: (x => PrototypeAssignableProperty.UserPropertyName.Get(x) is var userProperty && (userProperty == null || userProperty == "") ? (MetadataProperties.DisplayName.Get(PrototypeAssignableProperty.Property.Get(x)) ?? PrototypeAssignableProperty.Property.Get(x).Name) : userProperty),
                       setValue: ((x, value) => PrototypeAssignableProperty.UserPropertyName.Set(x, value)),
                       defaultValue: "",
                       syncFlags: PropertyFlags.Editable | PropertyFlags.EditLive | PropertyFlags.RaisePropertyChanged,
                       rules: new SimplePropertyGridRules[] { new CommonWrappingRules<object>(), new SimplePropertyGridRules<string> () { View = new SimplePropertyView<string>()} }
                   );
        }
        private Lazy<ApplicationModel.IViewModel> m_Channel;
        public ApplicationModel.IViewModel Channel
        {
            get
            {
                return m_Channel.Value;
            }
        }

        /// <summary>
        /// The channel is stored zero-based and shown one-based. A stored 0 displays as 1, and
        /// entering 4 stores 3. Both directions cast back to byte, so the arithmetic wraps instead
        /// of failing: stored 255 shows 0, and an entered 0 would store 255. The validation below
        /// rejects values under 1.
        /// </summary>
        private ApplicationModel.IViewModel CreateUiFor_Channel()
        {
            return SimplePropertyGrid.GenerateSingle<object, PrototypeAssignableProperty, byte>
                   (
                       context: null,
                       targets: Targets,
                       valueName: "value",
                       getValue: (x => (byte)(KbusAssignablePropertyParameters.Channel.Get(PrototypeAssignableProperty.AssignedParameters.Get(x) as KbusAssignablePropertyParameters) + 1)),
                       setValue: ((x, value) => KbusAssignablePropertyParameters.Channel.Set(PrototypeAssignableProperty.AssignedParameters.Get(x) as KbusAssignablePropertyParameters, (byte)(value-1))),
                       defaultValue: 1,
                       syncFlags: PropertyFlags.Editable | PropertyFlags.EditLive | PropertyFlags.RaisePropertyChanged,
                       rules: new SimplePropertyGridRules[] { new CommonWrappingRules<object>(), new SimplePropertyGridRules<byte> () {
                           View = new EditablePropertyViewWrapper<byte>(new SimplePropertyView<byte>()), Validation = (x, v) => {
                           // Every target is checked against the channel count of its own device,
                           // and the first device whose range excludes v produces the error. With
                           // a channel count of 4, entering 5 fails with "1..4" and entering 4
                           // passes. Targets that are not Items, or that have no device, are not
                           // checked.
                           for (int i = 0; i < Targets.Length; i++)
                           {
                               Item propertyTarget = TargetSource[i] as Item;
                               if (propertyTarget != null)
                               {
                                   // Looks up a "device" item among the target's parents and the
                                   // target itself. The channel count comes from that device's
                                   // K-bus parameters.
                                   Item device = propertyTarget.ParentsAndSelfFirstOrDefault("device");
                                   if (device != null)
                                   {
                                       var deviceParameters = DeviceProperties.DeviceParameters.Get(device) as KbusDeviceParameters;
                                       var channelCount = KbusDeviceParameters.ChannelCountProperty.Get(deviceParameters);
                                       if(v<1 || v>channelCount)
                                       {
                                           return new Exception(SH.Format(GT._("Channel number is out of range 1..{0}"), channelCount));
                                       }
                                   }
                               }
                           }
                           // A null result signals that the value is accepted.
                           return null;                           
                       }}});
        }

        /// <summary>
        /// Runs the same per-device range check as the Channel editor's inline validation, in the
        /// (target, value) shape used by the grid rules. It reads Targets and TargetSource in the
        /// same index-paired way.
        /// </summary>
        private Exception Validation_Channel(object x, byte v)
        {
            for (int i = 0; i < Targets.Length; i++)
            {
                Item propertyTarget = TargetSource[i] as Item;
                if (propertyTarget != null)
                {
                    Item device = propertyTarget.ParentsAndSelfFirstOrDefault("device");
                    if (device != null)
                    {
                        var deviceParameters = DeviceProperties.DeviceParameters.Get(device) as KbusDeviceParameters;
                        var channelCount = KbusDeviceParameters.ChannelCountProperty.Get(deviceParameters);
                        if (v < 1 || v > channelCount)
                        {
                            return new Exception(SH.Format(GT._("Channel number is out of range 1..{0}"), channelCount));
                        }
                    }
                }
            }
            return null;
        }
        private Lazy<ApplicationModel.IViewModel> m_Register;
        public ApplicationModel.IViewModel Register
        {
            get
            {
                return m_Register.Value;
            }
        }

        /// <summary>
        /// Unlike the channel, the register is stored exactly as shown, with no one-based shift.
        /// Its valid range is the fixed 1..63 rather than a per-device count, and the default shown
        /// is 1.
        /// </summary>
        private ApplicationModel.IViewModel CreateUiFor_Register()
        {
            return SimplePropertyGrid.GenerateSingle<object, PrototypeAssignableProperty, byte>
                   (
                       context: null,
                       targets: Targets,
                       valueName: "value",
                       getValue: (x => KbusAssignablePropertyParameters.Register.Get(PrototypeAssignableProperty.AssignedParameters.Get(x) as KbusAssignablePropertyParameters)),
                       setValue: ((x, value) => KbusAssignablePropertyParameters.Register.Set(PrototypeAssignableProperty.AssignedParameters.Get(x) as KbusAssignablePropertyParameters, value)),
                       defaultValue: 1,
                       syncFlags: PropertyFlags.Editable | PropertyFlags.EditLive | PropertyFlags.RaisePropertyChanged,
                       rules: new SimplePropertyGridRules[] { new CommonWrappingRules<object>(), new SimplePropertyGridRules<byte> () {
                           View = new EditablePropertyViewWrapper<byte>(new SimplePropertyView<byte>()), Validation = (x, v) => {
                               // The range check does not depend on the target, so values such as
                               // 0 or 64 are rejected for every selected item alike.
                               if (v < 1 || v > 63)
                               {
                                   return new Exception(GT._("Register number is out of range 1..63"));
                               }
                               return null;
                       }}});
        }
        private Lazy<ApplicationModel.IViewModel> m_Offset;
        public ApplicationModel.IViewModel Offset
        {
            get
            {
                return m_Offset.Value;
            }
        }

        /// <summary>
        /// Passes the byte through unchanged in both directions. There is no validation rule, so
        /// any byte from 0 to 255 is accepted, and the default is 0.
        /// </summary>
        private ApplicationModel.IViewModel CreateUiFor_Offset()
        {
            return SimplePropertyGrid.GenerateSingle<object, PrototypeAssignableProperty, byte>
                   (
                       context: null,
                       targets: Targets,
                       valueName: "value",
                       getValue: (x => KbusAssignablePropertyParameters.Offset.Get(PrototypeAssignableProperty.AssignedParameters.Get(x) as KbusAssignablePropertyParameters)),
                       setValue: ((x, value) => KbusAssignablePropertyParameters.Offset.Set(PrototypeAssignableProperty.AssignedParameters.Get(x) as KbusAssignablePropertyParameters, value)),
                       defaultValue: (byte)0,
                       syncFlags: PropertyFlags.Editable | PropertyFlags.EditLive | PropertyFlags.RaisePropertyChanged,
                       rules: new SimplePropertyGridRules[] { new CommonWrappingRules<object>(), new SimplePropertyGridRules<byte> () { View = new EditablePropertyViewWrapper<byte>(new SimplePropertyView<byte>())}});
        }
        private Lazy<ApplicationModel.IViewModel> m_ByteCount;
        public ApplicationModel.IViewModel ByteCount
        {
            get
            {
                return m_ByteCount.Value;
            }
        }

        /// <summary>
        /// Like Offset, it passes the byte through unchanged, has no validation beyond the byte
        /// type, and defaults to 0.
        /// </summary>
        private ApplicationModel.IViewModel CreateUiFor_ByteCount()
        {
            return SimplePropertyGrid.GenerateSingle<object, PrototypeAssignableProperty, byte>
                   (
                       context: null,
                       targets: Targets,
                       valueName: "value",
                       getValue: (x => KbusAssignablePropertyParameters.ByteCount.Get(PrototypeAssignableProperty.AssignedParameters.Get(x) as KbusAssignablePropertyParameters)),
                       setValue: ((x, value) => KbusAssignablePropertyParameters.ByteCount.Set(PrototypeAssignableProperty.AssignedParameters.Get(x) as KbusAssignablePropertyParameters, value)),
                       defaultValue: (byte)0,
                       syncFlags: PropertyFlags.Editable | PropertyFlags.EditLive | PropertyFlags.RaisePropertyChanged,
                       rules: new SimplePropertyGridRules[] { new CommonWrappingRules<object>(), new SimplePropertyGridRules<byte> () { View = new EditablePropertyViewWrapper<byte>(new SimplePropertyView<byte>())}});
        }
        private Lazy<ApplicationModel.IViewModel> m_ShiftValue;
        public ApplicationModel.IViewModel ShiftValue
        {
            get
            {
                return m_ShiftValue.Value;
            }
        }

        /// <summary>
        /// Passes the byte through unchanged with the same default and limits as Offset and
        /// ByteCount. Any meaning of the shift is applied by code that reads the parameters, not
        /// here.
        /// </summary>
        private ApplicationModel.IViewModel CreateUiFor_ShiftValue()
        {
            return SimplePropertyGrid.GenerateSingle<object, PrototypeAssignableProperty, byte>
                   (
                       context: null,
                       targets: Targets,
                       valueName: "value",
                       getValue: (x => KbusAssignablePropertyParameters.ShiftValue.Get(PrototypeAssignableProperty.AssignedParameters.Get(x) as KbusAssignablePropertyParameters)),
                       setValue: ((x, value) => KbusAssignablePropertyParameters.ShiftValue.Set(PrototypeAssignableProperty.AssignedParameters.Get(x) as KbusAssignablePropertyParameters, value)),
                       defaultValue: (byte)0,
                       syncFlags: PropertyFlags.Editable | PropertyFlags.EditLive | PropertyFlags.RaisePropertyChanged,
                       rules: new SimplePropertyGridRules[] { new CommonWrappingRules<object>(), new SimplePropertyGridRules<byte> () { View = new EditablePropertyViewWrapper<byte>(new SimplePropertyView<byte>())}});
        }
        private Lazy<ApplicationModel.IViewModel> m_ReadOnly;
        public ApplicationModel.IViewModel ReadOnly
        {
            get
            {
                return m_ReadOnly.Value;
            }
        }

        /// <summary>
        /// Reads and writes the flag directly on the PrototypeAssignableProperty, not on the K-bus
        /// parameters. This editor therefore works even when AssignedParameters holds no K-bus
        /// object. It defaults to false.
        /// </summary>
        private ApplicationModel.IViewModel CreateUiFor_ReadOnly()
        {
            return SimplePropertyGrid.GenerateSingle<object, PrototypeAssignableProperty, bool>
                   (
                       context: null,
                       targets: Targets,
                       valueName: "value",
                       getValue: (x => PrototypeAssignableProperty.ReadOnly.Get(x)),
                       setValue: ((x, value) => PrototypeAssignableProperty.ReadOnly.Set(x, value)),
                       defaultValue: false,
                       syncFlags: PropertyFlags.Editable | PropertyFlags.EditLive | PropertyFlags.RaisePropertyChanged,
                       rules: new SimplePropertyGridRules[] { new CommonWrappingRules<object>(), new SimplePropertyGridRules<bool> () { View = new EditablePropertyViewWrapper<bool>(new SimplePropertyView<bool>())}});
        }
    }
}
