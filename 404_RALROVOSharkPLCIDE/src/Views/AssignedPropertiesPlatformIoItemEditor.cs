/*
 * Builds the property-grid rows for a set of assigned platform I/O properties: the displayed name,
 * register, offset, byte count, shift value, global-parameter flag and read-only flag. Each row is
 * created lazily by SimplePropertyGrid.GenerateSingle from a getter and setter lambda that run
 * over the Targets array. Five rows reach their values through each target's AssignedParameters
 * cast to PlatformIoAssignablePropertyParameters, and CreateNewParameters produces that same type.
 * Targets should be set before any row property is first read, because each row reads this.Targets
 * only once, when it is built.
 */
using System;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using static RALROVO.SharkPLC.IDE.Definitions.View.PropertyGridRules;

namespace RALROVO.SharkPLC.IDE.Views
{
    /// <summary>
    /// The base is constructed with an empty string, and the wrapped model's change notifications
    /// are forwarded as they are.
    /// </summary>
    public class AssignedPropertiesPlatformIoItemEditor : ModelViewModel<PrototypeAssignableProperty>, IAssignedPropertiesItemEditor
    {
        public Object[] TargetSource
        {
            get;
            set;
        }

        /// <summary>
        /// Every row generator receives this array as its set of edited items. Replacing it after a
        /// row has been built does not rebuild that row.
        /// </summary>
        public PrototypeAssignableProperty[] Targets
        {
            get;
            set;
        }

        /// <summary>
        /// Each field holds a factory that runs on the first read of its public property. The Lazy
        /// wrapper caches the generated row, so each row is built at most once per editor instance.
        /// </summary>
        private Lazy<IViewModel> m_PropertyName = null;
        private Lazy<IViewModel> m_Register = null;
        private Lazy<IViewModel> m_Offset = null;
        private Lazy<IViewModel> m_ByteCount = null;
        private Lazy<IViewModel> m_ShiftValue = null;
        private Lazy<IViewModel> m_GlobalParameter = null;
        private Lazy<IViewModel> m_ReadOnly = null;
        /// <summary>
        /// Reading any of these properties triggers generation of its row, which reads Targets at
        /// that moment.
        /// </summary>
        public IViewModel PropertyName { get { return m_PropertyName.Value; } }
        public IViewModel Register { get { return m_Register.Value; } }
        public IViewModel Offset { get { return m_Offset.Value; } }
        public IViewModel ByteCount { get { return m_ByteCount.Value; } }
        public IViewModel ShiftValue { get { return m_ShiftValue.Value; } }
        public IViewModel GlobalParameter { get { return m_GlobalParameter.Value; } }
        public IViewModel ReadOnly { get { return m_ReadOnly.Value; } }


        public AssignedPropertiesPlatformIoItemEditor() : base("")
        {
            // The getter picks the shown name in three steps: the user-assigned name if it is
            // neither null nor empty; otherwise the DisplayName metadata of the underlying
            // Property; otherwise that Property's Name. For example, with a user name of "" and no
            // display name, the plain property name is shown. The setter writes only
            // UserPropertyName. Unlike the other rows, the view is a bare SimplePropertyView
            // without the editable wrapper.
            m_PropertyName = new Lazy<IViewModel>(() => { return SimplePropertyGrid.GenerateSingle<object, PrototypeAssignableProperty, string>(null, this.Targets, "value", (x) => { var userName = PrototypeAssignableProperty.UserPropertyName.Get(x); if (userName == null || userName == "") { var displayName = MetadataProperties.DisplayName.Get(PrototypeAssignableProperty.Property.Get(x)); if (displayName == null) { return PrototypeAssignableProperty.Property.Get(x).Name; } else return displayName; } else return userName; }, (x, value) => { PrototypeAssignableProperty.UserPropertyName.Set(x, value); }, "", PropertyFlags.ReadOnly | PropertyFlags.IsVisible | PropertyFlags.AutoRefresh, new CommonWrappingRules<object>(), new SimplePropertyGridRules<string> { View = new SimplePropertyView<string>(null, null) }); });
            // The `as` cast yields null when a target's AssignedParameters is of another type, and
            // that null is what is passed to Register.Get and Register.Set. The value is a UInt16
            // with a default of 0.
            m_Register = new Lazy<IViewModel>(() => { return SimplePropertyGrid.GenerateSingle<object, PrototypeAssignableProperty, UInt16>(null, this.Targets, "value", (x) => { PlatformIoAssignablePropertyParameters parameters = PrototypeAssignableProperty.AssignedParameters.Get(x) as PlatformIoAssignablePropertyParameters; return PlatformIoAssignablePropertyParameters.Register.Get(parameters); }, (x, value) => { PlatformIoAssignablePropertyParameters parameters = PrototypeAssignableProperty.AssignedParameters.Get(x) as PlatformIoAssignablePropertyParameters; PlatformIoAssignablePropertyParameters.Register.Set(parameters, value); }, (UInt16)0, PropertyFlags.ReadOnly | PropertyFlags.IsVisible | PropertyFlags.AutoRefresh, new CommonWrappingRules<object>(), new SimplePropertyGridRules<UInt16> { View = new EditablePropertyViewWrapper<UInt16>(new SimplePropertyView<UInt16>(null, null), null, null) }); });
            // This row has the same shape as the register row, but reads and writes the Offset
            // parameter as a UInt32.
            m_Offset = new Lazy<IViewModel>(() => { return SimplePropertyGrid.GenerateSingle<object, PrototypeAssignableProperty, UInt32>(null, this.Targets, "value", (x) => { PlatformIoAssignablePropertyParameters parameters = PrototypeAssignableProperty.AssignedParameters.Get(x) as PlatformIoAssignablePropertyParameters; return PlatformIoAssignablePropertyParameters.Offset.Get(parameters); }, (x, value) => { PlatformIoAssignablePropertyParameters parameters = PrototypeAssignableProperty.AssignedParameters.Get(x) as PlatformIoAssignablePropertyParameters; PlatformIoAssignablePropertyParameters.Offset.Set(parameters, value); }, (UInt32)0, PropertyFlags.ReadOnly | PropertyFlags.IsVisible | PropertyFlags.AutoRefresh, new CommonWrappingRules<object>(), new SimplePropertyGridRules<UInt32> { View = new EditablePropertyViewWrapper<UInt32>(new SimplePropertyView<UInt32>(null, null), null, null) }); });
            // This row follows the same pattern for ByteCount, also as a UInt32 with a default of
            // 0.
            m_ByteCount = new Lazy<IViewModel>(() => { return SimplePropertyGrid.GenerateSingle<object, PrototypeAssignableProperty, UInt32>(null, this.Targets, "value", (x) => { PlatformIoAssignablePropertyParameters parameters = PrototypeAssignableProperty.AssignedParameters.Get(x) as PlatformIoAssignablePropertyParameters; return PlatformIoAssignablePropertyParameters.ByteCount.Get(parameters); }, (x, value) => { PlatformIoAssignablePropertyParameters parameters = PrototypeAssignableProperty.AssignedParameters.Get(x) as PlatformIoAssignablePropertyParameters; PlatformIoAssignablePropertyParameters.ByteCount.Set(parameters, value); }, (UInt32)0, PropertyFlags.ReadOnly | PropertyFlags.IsVisible | PropertyFlags.AutoRefresh, new CommonWrappingRules<object>(), new SimplePropertyGridRules<UInt32> { View = new EditablePropertyViewWrapper<UInt32>(new SimplePropertyView<UInt32>(null, null), null, null) }); });
            // The shift value is carried as a byte, so the grid can only hold values from 0 to
            // 255.
            m_ShiftValue = new Lazy<IViewModel>(() => { return SimplePropertyGrid.GenerateSingle<object, PrototypeAssignableProperty, byte>(null, this.Targets, "value", (x) => { PlatformIoAssignablePropertyParameters parameters = PrototypeAssignableProperty.AssignedParameters.Get(x) as PlatformIoAssignablePropertyParameters; return PlatformIoAssignablePropertyParameters.ShiftValue.Get(parameters); }, (x, value) => { PlatformIoAssignablePropertyParameters parameters = PrototypeAssignableProperty.AssignedParameters.Get(x) as PlatformIoAssignablePropertyParameters; PlatformIoAssignablePropertyParameters.ShiftValue.Set(parameters, value); }, (byte)0, PropertyFlags.ReadOnly | PropertyFlags.IsVisible | PropertyFlags.AutoRefresh, new CommonWrappingRules<object>(), new SimplePropertyGridRules<byte> { View = new EditablePropertyViewWrapper<byte>(new SimplePropertyView<byte>(null, null), null, null) }); });
            // This boolean row defaults to false and goes through the assigned parameters like the
            // numeric rows.
            m_GlobalParameter = new Lazy<IViewModel>(() => { return SimplePropertyGrid.GenerateSingle<object, PrototypeAssignableProperty, bool>(null, this.Targets, "value", (x) => { PlatformIoAssignablePropertyParameters parameters = PrototypeAssignableProperty.AssignedParameters.Get(x) as PlatformIoAssignablePropertyParameters; return PlatformIoAssignablePropertyParameters.GlobalParameter.Get(parameters); }, (x, value) => { PlatformIoAssignablePropertyParameters parameters = PrototypeAssignableProperty.AssignedParameters.Get(x) as PlatformIoAssignablePropertyParameters; PlatformIoAssignablePropertyParameters.GlobalParameter.Set(parameters, value); }, false, PropertyFlags.ReadOnly | PropertyFlags.IsVisible | PropertyFlags.AutoRefresh, new CommonWrappingRules<object>(), new SimplePropertyGridRules<bool> { View = new EditablePropertyViewWrapper<bool>(new SimplePropertyView<bool>(null, null), null, null) }); });
            // Unlike the rows above, this flag is read and written directly on the assignable
            // property, not on its assigned parameters.
            m_ReadOnly = new Lazy<IViewModel>(() => { return SimplePropertyGrid.GenerateSingle<object, PrototypeAssignableProperty, bool>(null, this.Targets, "value", (x) => { return PrototypeAssignableProperty.ReadOnly.Get(x); }, (x, value) => { PrototypeAssignableProperty.ReadOnly.Set(x, value); }, false, PropertyFlags.ReadOnly | PropertyFlags.IsVisible | PropertyFlags.AutoRefresh, new CommonWrappingRules<object>(), new SimplePropertyGridRules<bool> { View = new EditablePropertyViewWrapper<bool>(new SimplePropertyView<bool>(null, null), null, null) }); });
        }

        /// <summary>
        /// Re-raising the name unchanged lets bindings on this editor see changes made to the
        /// wrapped model.
        /// </summary>
        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            this.RaisePropertyChanged(propertyName);
        }

        /// <summary>
        /// Returns a fresh parameters object of the type that the row getters cast
        /// AssignedParameters to. Parameters of any other type would make those casts produce null.
        /// </summary>
        public Parameters CreateNewParameters()
        {
            return new PlatformIoAssignablePropertyParameters();
        }
    }
}
