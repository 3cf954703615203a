/*
 * Describes a REAL-valued time-program type to the IDE and builds property-grid properties and
 * editor rules for variables of that type. Three compound identifiers backed by
 * ElementaryType.Real are registered as known items with the base class. The value-property
 * overloads return null unless the looked-up item is backed by Real. Rule creation needs
 * DeferredReference metadata with a named element, then attaches either a TpgEditor<float> view or
 * the base class's code view, with 1 preselected and no default state descriptions. Only the
 * non-partial known items are exposed as ST type identifiers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Resources;
using RALROVO.SharkPLC.IDE.Views.TpgEditor;
using RALROVO.SharkPLC.ImageParser;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;

namespace RALROVO.SharkPLC.IDE.Definitions.StTypeDescriptors
{
    /// <summary>
    /// Real scheduler type metadata handler
    /// </summary>
    public class FloatTpgTypeDescriptor :
        TpgTypeDescriptorBase<float>, IStTypePropertyGridDescriptor, IStTypeDescriptor, IIdentifiableTypeDescriptor, INumericTypeDescriptor
    {
        /// <summary>
        /// Editors this descriptor targets
        /// </summary>
        public TargetEditor TargetEditors { get { return TargetEditorHelper.NewPage; } }

        /// <summary>
        /// Class constructor
        /// </summary>
        public FloatTpgTypeDescriptor()
            :
            this(new TpgTypeItem
            (
                CanonicalCompoundIdentifier.Create(new[] { "lib", "hvac", "v1_0", "t18_real_scheduler" }, false),
                ElementaryType.Real,
                partialTypeName: true,
                exceptions: false
            ), new TpgTypeItem
            (
                CanonicalCompoundIdentifier.Create(new[] { "lib", "hvac", "v1_0", "t18_real_scheduler_base" }, false),
                ElementaryType.Real,
                partialTypeName: false,
                exceptions: false
            ), new TpgTypeItem
            (
                CanonicalCompoundIdentifier.Create(new[] { "lib", "hvac", "v1_1", "t18_real_scheduler" }, false),
                ElementaryType.Real,
                partialTypeName: true,
                exceptions: false
            ))
        { }

        /// <summary>Class constructor</summary>
        public FloatTpgTypeDescriptor(params TpgTypeItem[] knownTypes)
            : base(knownTypes)
        { }

        #region static data

        /// <summary>
        /// Float schedules have no predefined states: the lazy value is an empty array, so editors
        /// and GetDefaultStates get no default descriptions.
        /// </summary>
        static readonly Lazy<StateDescription<float>[]> m_DefaultScheduleDescriptions = new Lazy<StateDescription<float>[]>
        (
            () => new StateDescription<float>[0],
            isThreadSafe: true
        );

        #endregion

        #region Overrides of TpgTypeDescriptorBase<float>

        /// <summary>Creates a property to expose a named variable of this type on the UI.</summary>
        public PropertyDefinitionBase CreateValueProperty<Ttarget>(string propname, Type type, Func<Ttarget, string> getter, Action<Ttarget, string> setter) where Ttarget : class
        {
            var knownType = this.FindTpgItemForIdentifier(type.FullNameIdentifier);
            // Accepts only a known item whose native type is Real and passes its Exceptions flag
            // on to the base builder; anything else yields null.
            return knownType != null && knownType.NativeType.Equals(ElementaryType.Real)
                ? this.CreateStValueProperty(propname, type, knownType.Exceptions, getter, setter)
                : (PropertyDefinitionBase)null;
        }

        /// <summary>Creates a property to expose a named variable of this type on the UI.</summary>
        public PropertyDefinitionBase CreateValueProperty<Ttarget>(string propname, Type type, Func<Ttarget, Value> getter, Action<Ttarget, object, Func<object, Value, Value>> setter) where Ttarget : class
        {
            var knownType = this.FindTpgItemForIdentifier(type.FullNameIdentifier);
            if ((knownType == null) || (knownType.NativeType.Equals(ElementaryType.Real) == false))
                return null;
            // Casts the object target back to Ttarget for the caller's getter and setter; the
            // setter receives SafePackValue as its packing function.
            return CreateValueProperty(propname, type, knownType.Exceptions, (x) => getter((Ttarget) x), (x, val) => setter((Ttarget) x, val, SafePackValue));
        }

        /// <summary>
        /// Create rules for the property
        /// </summary>
        public SimplePropertyGridRules CreateRules(Type basetype, PropertyDefinitionBase prop)
        {
            // Returns null unless the metadata is a DeferredReference whose element has a full
            // name identifier.
            if (!(prop.Metadata is DeferredReference deferredMetadata))
            {
                return null;
            }

            DeferredReference deferredReference = deferredMetadata as DeferredReference;
            if (deferredReference == null)
            {
                return null;
            }
            if (deferredReference.Element?.FullNameIdentifier == null)
            {
                return null;
            }
            // Wraps a plain property view in editable and custom-editor wrappers; the editor
            // lambda opens TpgEditor<float> on the unwrapped target with 1f preselected and the
            // empty description set.
            var dlgRules = new SimplePropertyGridRules<TimeProgramDefinition<float>>();
            dlgRules.View =
                new CustomEditorPropertyViewWrapper<TimeProgramDefinition<float>>(new EditablePropertyViewWrapper<TimeProgramDefinition<float>>(
             new SimplePropertyView<TimeProgramDefinition<float>>(null, prop), null, null),
             (pv, x, rules) => TpgEditor<float>.Create(pv, SimplePropertyGrid.UnwrapTarget(x), rules.Getter,
                 selectedValue: 1f, defaultDescriptions: m_DefaultScheduleDescriptions.Value),
             false);
            return dlgRules;
        }

        /// <summary>
        /// Create rules for in code view
        /// </summary>
        public SimplePropertyGridRules CreateStRules(Type basetype, PropertyDefinitionBase prop)
        {
            if (!(prop.Metadata is DeferredReference deferredMetadata))
            {
                return null;
            }

            DeferredReference deferredReference = deferredMetadata as DeferredReference;
            if (deferredReference == null)
            {
                return null;
            }
            if (deferredReference.Element?.FullNameIdentifier == null)
            {
                return null;
            }
            var dlgRules = new SimplePropertyGridRules<TimeProgramDefinition<float>>();
            // Same guards as CreateRules, but the view comes from the base class's code-view
            // builder with the same preselected value and descriptions.
            dlgRules.View = CreatePropertyViewForStRules(prop, selectedValue:1f,defaultValues: m_DefaultScheduleDescriptions.Value);
            return dlgRules;
        }

        /// <summary>
        /// Return default states for default schedules
        /// </summary>
        public override IEnumerable<IStateDescription> GetDefaultStates()
        {
            // Always an empty sequence for this descriptor.
            return m_DefaultScheduleDescriptions.Value;
        }
        #endregion

        public SimplePropertyGridRules CreateDialogRules(Type type, PropertyDefinitionBase p)
        {
            return CreateRules(type, p);
        }


        public SimplePropertyGridRules CreateDialogStRules(Type type, PropertyDefinitionBase p)
        {
            return CreateStRules(type, p);
        }

        IEnumerable<IIdentifier> IIdentifiableTypeDescriptor.StTypeIdentifiers
        {
            get
            {
                // Recomputed from m_KnownTypes on each access and keeps only items whose
                // PartialTypeName is false. With the default constructor that leaves just the
                // scheduler base identifier, so the two partial-name scheduler entries are not
                // reported, unlike in the bool descriptor.
                return m_KnownTypes.Where(item => !item.PartialTypeName).Select(item => item.TypeName);
            }
        }

        public void GetNumberRange(out Tuple<double, double> range, out bool isInteger)
        {
            // Reports the number range of the Real elementary type; the return value of
            // TryGetVariableNumberRange is not checked, so the out parameters hold whatever that
            // call assigns.
            RALROVO.Core.Extensions.TypeExtensions.TryGetVariableNumberRange(ElementaryType.Real, out range, out isInteger);
        }
    }
}
