/*
 * Describes a boolean time-program type to the IDE and builds property-grid properties and editor
 * rules for variables of that type. Three compound ST type identifiers, each backed by the Bool
 * elementary type, are registered as known items with the base class. Both CreateValueProperty
 * overloads look up the type's full name among those items and return null unless the match is
 * backed by Bool. CreateRules and CreateStRules need property metadata that is a DeferredReference
 * whose element has a full name. CreateRules attaches a TpgEditor-based custom view, and
 * CreateStRules attaches the base class's code-view view; both are seeded with the shared
 * True/False state descriptions. The dialog methods forward to these two.
 */
using System;
using System.Collections.Generic;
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
    /// boolean scheduler type metadata handler
    /// </summary>
    public class BoolTpgTypeDescriptor :
        TpgTypeDescriptorBase<bool>, IStTypePropertyGridDescriptor, IStTypeDescriptor, IIdentifiableTypeDescriptor, INumericTypeDescriptor
    {
        /// <summary>
        /// Editors this descriptor targets
        /// </summary>
        public TargetEditor TargetEditors { get { return TargetEditorHelper.NewPage; } }

        /// <summary>
        /// ST Type identifier mappings
        /// </summary>
        public IEnumerable<IIdentifier> StTypeIdentifiers { get { return m_StTypeIdentifiers; } }

        /// <summary>
        /// Registers the known types with the base class: the two scheduler entries are marked as
        /// partial type names and the base entry is not, and all have exceptions turned off. The
        /// same three identifiers are listed again in m_StTypeIdentifiers, so a change here must be
        /// mirrored there.
        /// </summary>
        public BoolTpgTypeDescriptor()
            : this(new TpgTypeItem
            (
                CanonicalCompoundIdentifier.Create(new[] { "lib", "hvac", "v1_0", "t17_boolean_scheduler" }, false),
                ElementaryType.Bool,
                partialTypeName: true,
                exceptions: false
            ), new TpgTypeItem
            (
                CanonicalCompoundIdentifier.Create(new[] { "lib", "hvac", "v1_0", "t17_boolean_scheduler_base" }, false),
                ElementaryType.Bool,
                partialTypeName: false,
                exceptions: false
            ), new TpgTypeItem
            (
                CanonicalCompoundIdentifier.Create(new[] { "lib", "hvac", "v1_1", "t17_boolean_scheduler" }, false),
                ElementaryType.Bool,
                partialTypeName: true,
                exceptions: false
            ))
        { }

        /// <summary>Class constructor</summary>
        public BoolTpgTypeDescriptor(params TpgTypeItem[] knownTypes)
            : base(knownTypes)
        { }

        #region static data

        /// <summary>
        /// Identifiers exposed through StTypeIdentifiers; this list is fixed and includes the
        /// partial-name entries as well as the base entry, whereas the float descriptor derives its
        /// list from the known items.
        /// </summary>
        static readonly IIdentifier[] m_StTypeIdentifiers = new IIdentifier[] 
        {
            CanonicalCompoundIdentifier.Create(new[] { "lib", "hvac", "v1_0", "t17_boolean_scheduler" }, false),
            CanonicalCompoundIdentifier.Create(new[] { "lib", "hvac", "v1_0", "t17_boolean_scheduler_base" }, false),
            CanonicalCompoundIdentifier.Create(new[] { "lib", "hvac", "v1_1", "t17_boolean_scheduler" }, false)
        };


        /// <summary>
        /// Lazy so that the palette lookup through ColorPaletteManager.Current runs on first use
        /// rather than when the type loads; isThreadSafe means a single array is built and then
        /// shared by every editor and every GetDefaultStates caller.
        /// </summary>
        static readonly Lazy<StateDescription<bool>[]> m_DefaultScheduleDescriptions = new Lazy<StateDescription<bool>[]>
        (
            () => new StateDescription<bool>[]
            {
                new StateDescription<bool>()
                {
                    Value = true,
                    Description = "True",
                    Color = ColorPaletteManager.Current.GetTaggedColor("TPG_TRUE").ToString(),
                },
                new StateDescription<bool>()
                {
                    Value = false,
                    Description = "False",
                    Color = ColorPaletteManager.Current.GetTaggedColor("TPG_FALSE").ToString(),
                }
            },
            isThreadSafe: true
        );



        #endregion

        #region Overrides of TpgTypeDescriptorBase<bool>

        /// <summary>Creates a property to expose a named variable of this type on the UI.</summary>
        public PropertyDefinitionBase CreateValueProperty<Ttarget>(string propname, Type type, Func<Ttarget, string> getter, Action<Ttarget, string> setter) where Ttarget : class
        {
            // Only a known item whose native type is Bool qualifies; for example, an identifier
            // registered with Real, or one not registered at all, yields null. The item's
            // Exceptions flag is passed on to the base builder.
            var knownType = this.FindTpgItemForIdentifier(type.FullNameIdentifier);
            return knownType != null && knownType.NativeType.Equals(ElementaryType.Bool)
                ? this.CreateStValueProperty(propname, type, knownType.Exceptions, getter, setter)
                : (PropertyDefinitionBase)null;
        }

        /// <summary>Creates a property to expose a named variable of this type on the UI.</summary>
        public PropertyDefinitionBase CreateValueProperty<Ttarget>(string propname, Type type, Func<Ttarget, Value> getter, Action<Ttarget, object, Func<object, Value, Value>> setter) where Ttarget : class
        {
            var knownType = this.FindTpgItemForIdentifier(type.FullNameIdentifier);
            if ((knownType == null) || (knownType.NativeType.Equals(ElementaryType.Bool) == false))
                return null;
            // Adapts the typed getter and setter to object-typed lambdas for the base builder,
            // casting the target back to Ttarget; the setter receives SafePackValue as its packing
            // function.
            return CreateValueProperty(propname, type, knownType.Exceptions, (x) => getter((Ttarget) x), (x, val) => setter((Ttarget) x, val, SafePackValue));
        }

        /// <summary>
        /// Create rules for the property
        /// </summary>
        public SimplePropertyGridRules CreateRules(Type basetype, PropertyDefinitionBase prop)
        {
            // Rules are produced only when the metadata is a DeferredReference whose element
            // carries a full name identifier; every other case returns null.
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
            // The view nests a plain property view inside an editable wrapper and a custom-editor
            // wrapper; the lambda opens TpgEditor<bool> on the unwrapped target, with true
            // preselected and the shared True/False descriptions.
            var dlgRules = new SimplePropertyGridRules<TimeProgramDefinition<bool>>();
            dlgRules.View =
                new CustomEditorPropertyViewWrapper<TimeProgramDefinition<bool>>(new EditablePropertyViewWrapper<TimeProgramDefinition<bool>>(
                new SimplePropertyView<TimeProgramDefinition<bool>>(null, prop), null, null),
                (pv, x, rules) => TpgEditor<bool>.Create(pv, SimplePropertyGrid.UnwrapTarget(x), rules.Getter,
                    selectedValue: true, defaultDescriptions: m_DefaultScheduleDescriptions.Value),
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
            var dlgRules = new SimplePropertyGridRules<TimeProgramDefinition<bool>>();
            // Same guards as CreateRules, but the view comes from the base class's
            // CreatePropertyViewForStRules, with the same preselected value and descriptions.
            dlgRules.View = CreatePropertyViewForStRules(prop, selectedValue: true, defaultValues: m_DefaultScheduleDescriptions.Value);
            return dlgRules;
        }

        /// <summary>
        /// Return default states for default schedules
        /// </summary>
        public override IEnumerable<IStateDescription> GetDefaultStates()
        {
            // Returns the shared lazily built array itself, so every caller sees the same
            // instances.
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

        /// <summary>
        /// Reports the number range of the Bool elementary type through TryGetVariableNumberRange;
        /// its return value is not checked, so range and isInteger hold whatever that call assigns
        /// to the out parameters.
        /// </summary>
        public void GetNumberRange(out Tuple<double, double> range, out bool isInteger)
        {
            RALROVO.Core.Extensions.TypeExtensions.TryGetVariableNumberRange(ElementaryType.Bool, out range, out isInteger);
        }
    }
}
