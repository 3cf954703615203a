/*
 * Cell editors for the Modbus settings of an instance, and the registry that maps deploy platforms
 * to data-grid column generators. Each editor follows an InstanceView's ActiveParameters. When
 * they are of the expected parameters type, Value shows the property as text and ValueEditor
 * builds a one-property grid; otherwise Value shows "-" and ValueEditor returns the undefined
 * view. The editors re-subscribe whenever ActiveParameters is replaced and raise Value when the
 * watched property changes. Composition builds the registry from every exported generator, indexes
 * the generators by the platform keys in their metadata, and creates a generator only when its
 * platform is first requested.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Platforms;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.Definitions.View;
using RALROVO.SharkPLC.IDE.Views.HmiUserDatasetEditor.CellEditors;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.Events;

using static RALROVO.SharkPLC.IDE.Definitions.View.PropertyGridRules;
namespace RALROVO.SharkPLC.IDE.Views.HmiUserDatasetEditor.DeployPlatforms
{
    #region [ Editors ]
    /// <summary>
    /// Shared plumbing for editors of one property on the instance's active parameters.
    /// m_PropertyName names the property whose change notifications refresh Value, and subclasses
    /// read m_Target.ActiveParameters on each access instead of caching it.
    /// </summary>
    internal abstract class ParametersEditorBase<TParameters> : ViewModelBase, IDisposable where TParameters : InstanceParameters
    {
        protected ParametersEditorBase(InstanceView view, string propertyName)
        {
            m_Target = view;
            m_PropertyName = propertyName;

            // The per-parameters subscription is created in OnActiveParametersChanged, which is
            // also called once here so that edits to the current parameters raise Value.
            m_OnActiveParametersChanged = view.AddPropertyChangedHandler(OnActiveParametersChanged, nameof(InstanceView.ActiveParameters));
            OnActiveParametersChanged(view);
        }
        public abstract string Value { get; }
        public abstract IViewModel ValueEditor { get; }

        /// <summary>
        /// Releases the per-parameters subscription and the ActiveParameters subscription, so the
        /// editor stops raising Value once it is disposed.
        /// </summary>
        public virtual void Dispose()
        {
            DisposeHelpers.Cleanup(ref m_OnValueChanged);
            DisposeHelpers.Cleanup(ref m_OnActiveParametersChanged);
        }

        /// <summary>
        /// Drops the subscription on the previous parameters object before subscribing to the new
        /// one, so an editor never raises Value for parameters that are no longer active. If the
        /// new ActiveParameters is null or of another type, no subscription is made and Value falls
        /// back to "-".
        /// </summary>
        private void OnActiveParametersChanged(InstanceView self)
        {
            if (m_OnValueChanged != null)
                DisposeHelpers.Cleanup(ref m_OnValueChanged);

            if (self.ActiveParameters is TParameters parameters)
            {
                // Any change of the watched property becomes a Value change notification, so
                // bindings on Value re-read the display text.
                m_OnValueChanged = parameters.AddPropertyChangedHandler(_ => RaisePropertyChanged(nameof(Value)), m_PropertyName);
            }
        }

        private void OnParametersChanged(TParameters obj)
        {
            RaisePropertyChanged(nameof(Value));
        }

        private IDisposable m_OnValueChanged;
        private IDisposable m_OnActiveParametersChanged;
        protected string m_PropertyName;
        protected InstanceView m_Target;
    }
    /// <summary>
    /// Edits the Modbus function code; Value shows the localized name of the current code.
    /// </summary>
    internal sealed class FunctionEditor : ParametersEditorBase<InstanceModbusParameters>
    {
        public FunctionEditor(InstanceView view) : base(view, nameof(InstanceModbusParameters.Function))
        {
        }
        public override string Value
        {
            get
            {
                if (m_Target.ActiveParameters is InstanceModbusParameters instance)
                    return FunctionProperty.Get(instance).GetLocalized();

                return "-";
            }
        }
        public override IViewModel ValueEditor
        {
            get
            {
                if (m_Target.ActiveParameters is InstanceModbusParameters instance)
                {
                    // Builds a single-property grid whose editor is an editable enumerated view
                    // offering every value in s_Options, plus the common wrapping rules.
                    return SimplePropertyGrid.GenerateSingle(instance, FunctionProperty, new SimplePropertyGridRules[]
                    {
                        new SimplePropertyGridRules<ModbusFunctionCodeEnum>()
                        {
                            View = new EditablePropertyViewWrapper<ModbusFunctionCodeEnum>(new EnumeratedPropertyViewWrapper<ModbusFunctionCodeEnum>(new SimplePropertyView<ModbusFunctionCodeEnum>())),
                            OptionGenerator = _ => s_Options,
                        },
                        new CommonWrappingRules<ModbusFunctionCodeEnum>()
                    });
                }

                return UndefinedValueView.Instance;
            }
        }

        /// <summary>
        /// Reads and writes Function directly on the parameters object; the grid edits the value
        /// through this definition and not through the property name.
        /// </summary>
        internal static readonly TemporaryPropertyDefinition<ModbusFunctionCodeEnum, InstanceModbusParameters> FunctionProperty = new TemporaryPropertyDefinition<ModbusFunctionCodeEnum, InstanceModbusParameters>("Temporary.Instance.Modbus.Endianness",
            target => target.Function,
            (target, value) => target.Function = value);

        /// <summary>
        /// All values of the enum, computed once per type and shared by the option list of every
        /// editor.
        /// </summary>
        private static readonly ModbusFunctionCodeEnum[] s_Options = Enum.GetValues(typeof(ModbusFunctionCodeEnum)).Cast<ModbusFunctionCodeEnum>().ToArray();
    }
    /// <summary>
    /// Same pattern as FunctionEditor, applied to the byte order of the Modbus data.
    /// </summary>
    internal sealed class EndiannessEditor : ParametersEditorBase<InstanceModbusParameters>
    {
        public EndiannessEditor(InstanceView view) : base(view, nameof(InstanceModbusParameters.Endianness))
        {
        }
        public override string Value
        {
            get
            {
                if (m_Target.ActiveParameters is InstanceModbusParameters instance)
                    return EndiannessProperty.Get(instance).GetLocalized();

                return "-";
            }
        }
        public override IViewModel ValueEditor
        {
            get
            {
                if (m_Target.ActiveParameters is InstanceModbusParameters instance)
                {
                    return SimplePropertyGrid.GenerateSingle(instance, EndiannessProperty, new SimplePropertyGridRules[]
                    {
                        new SimplePropertyGridRules<Endianness>()
                        {
                            View = new EditablePropertyViewWrapper<Endianness>(new EnumeratedPropertyViewWrapper<Endianness>(new SimplePropertyView<Endianness>())),
                            OptionGenerator = _ => s_Options,
                        },
                        new CommonWrappingRules<Endianness>()
                    });
                }

                return UndefinedValueView.Instance;
            }
        }

        internal static readonly TemporaryPropertyDefinition<Endianness, InstanceModbusParameters> EndiannessProperty = new TemporaryPropertyDefinition<Endianness, InstanceModbusParameters>("Temporary.Instance.Modbus.Endianness",
            target => target.Endianness,
            (target, value) => target.Endianness = value);

        private static readonly Endianness[] s_Options = Enum.GetValues(typeof(Endianness)).Cast<Endianness>().ToArray();
    }
    /// <summary>
    /// Edits the starting element as a plain integer; Value uses int.ToString, so 40 shows as "40".
    /// </summary>
    internal sealed class StartingElementEditor : ParametersEditorBase<InstanceModbusParameters>
    {
        public StartingElementEditor(InstanceView view) : base(view, nameof(InstanceModbusParameters.StartingElement))
        {
        }
        public override string Value
        {
            get
            {
                if (m_Target.ActiveParameters is InstanceModbusParameters instance)
                    return StartingRegisterProperty.Get(instance).ToString();

                return "-";
            }
        }
        public override IViewModel ValueEditor
        {
            get
            {
                if (m_Target.ActiveParameters is InstanceModbusParameters instance)
                {
                    return SimplePropertyGrid.GenerateSingle(instance, StartingRegisterProperty, new SimplePropertyGridRules[]
                    {
                        new SimplePropertyGridRules<int>()
                        {
                            // The validation returns an exception to reject a value and null to
                            // accept it. The bounds are inclusive, so 0 and 65537 are rejected
                            // while 1 and 65536 pass, and the message names both limits.
                            View = new EditablePropertyViewWrapper<int>(new SimplePropertyView<int>()),
                            Validation = (a, value) => (value < m_MinValue || value > m_MaxValue) ? new Exception(
                                SH.Format(GT._("Value must be within '{0}' and '{1}'."), m_MinValue, m_MaxValue)) : null
                        },
                        new CommonWrappingRules<int>()
                    });
                }

                return UndefinedValueView.Instance;
            }
        }

        internal static readonly TemporaryPropertyDefinition<int, InstanceModbusParameters> StartingRegisterProperty = new TemporaryPropertyDefinition<int, InstanceModbusParameters>("Temporary.Instance.Modbus.StartingRegister",
            target => target.StartingElement,
            (target, value) => target.StartingElement = value);

        private const Int32 m_MinValue = 1;
        private const Int32 m_MaxValue = 65536;
    }
    #endregion

    #region [ Generators ]
    /// <summary>
    /// Composition-exported registry. Instance resolves the single shared export from the global
    /// container on first use, and concurrent first calls get the same object.
    /// </summary>
    [Export]
    public sealed class PlatformDataGridRulesGenerators
    {
        public static PlatformDataGridRulesGenerators Instance => s_Instance.Value;
        private static readonly Lazy<PlatformDataGridRulesGenerators> s_Instance = new Lazy<PlatformDataGridRulesGenerators>(() =>
            GlobalContext.Container.GetExportedValue<PlatformDataGridRulesGenerators>(), System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);

        /// <summary>
        /// Receives every exported generator lazily, together with its platform metadata, without
        /// constructing any of them.
        /// </summary>
        [ImportingConstructor]
        public PlatformDataGridRulesGenerators([ImportMany] IEnumerable<Lazy<IPlatformDataGridRulesGenerator, IPlatformGeneratorMetadata>> generators)
        {
            m_ByPlatform = new Dictionary<string, Lazy<IPlatformDataGridRulesGenerator>>();

            foreach (Lazy<IPlatformDataGridRulesGenerator, IPlatformGeneratorMetadata> generator in generators)
            {
                // A generator with null Platforms registers nothing, and null or empty keys are
                // skipped.
                foreach (string platform in generator.Metadata.Platforms ?? Array.Empty<string>())
                {
                    if (String.IsNullOrEmpty(platform))
                        continue;

                    // Keys are compared case-sensitively. A platform claimed by two generators
                    // makes constructing the registry throw, so neither generator is picked.
                    if (m_ByPlatform.ContainsKey(platform))
                        throw new InvalidOperationException("Platform " + platform + " is already registered within generators. A platform must be registered for at most one generator.");

                    // The lazy itself is stored, so the generator is still not created here; one
                    // lazy can appear under several keys and is then shared between them.
                    m_ByPlatform[platform] = generator;
                }
            }
        }

        /// <summary>
        /// Returns an empty column set for a null platform, a null or empty key, or a key with no
        /// registered generator. Otherwise the first call for that generator creates it, and later
        /// calls reuse the same instance.
        /// </summary>
        public IEnumerable<SimpleDataGridColumnRules> Generate(DeployPlatform platform, InstanceEditorView target)
        {
            if (String.IsNullOrEmpty(platform?.Key))
                return Enumerable.Empty<SimpleDataGridColumnRules>();

            if (m_ByPlatform.TryGetValue(platform?.Key, out Lazy<IPlatformDataGridRulesGenerator> generator))
                return generator.Value.Generate(target);

            return Enumerable.Empty<SimpleDataGridColumnRules>();
        }

        private Dictionary<string, Lazy<IPlatformDataGridRulesGenerator>> m_ByPlatform;
    }

    /// <summary>
    /// Marks a generator class for export under IPlatformDataGridRulesGenerator and supplies the
    /// Platforms metadata that the registry reads; for example, [PlatformSpecificGenerator("a",
    /// "b")] registers one generator for the keys "a" and "b".
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    [MetadataAttribute]
    public sealed class PlatformSpecificGeneratorAttribute : ExportAttribute
    {
        public PlatformSpecificGeneratorAttribute(params string[] platforms) : base(typeof(IPlatformDataGridRulesGenerator))
        {
            // A null array becomes an empty one, so this attribute never yields null metadata.
            Platforms = platforms ?? Array.Empty<string>();
        }

        public string[] Platforms { get; }
    }
    #endregion
}
