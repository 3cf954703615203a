/*
 * Supplies property-grid and dialog editing for time-program variables whose schedule values are
 * UINT, limited to a fixed list of library type names. Each factory checks its input first. The
 * value-property factories need FindTpgItemForIdentifier to return an item with NativeType Uint
 * for the type's full name. The rule factories need property metadata that is a DeferredReference
 * to a named element. Otherwise a factory returns null, leaving the property to other descriptors.
 * Accepted properties get a TpgEditor view fed with two shared default states, 0 and 1, coloured
 * from the active palette.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;

namespace RALROVO.SharkPLC.IDE.Definitions.StTypeDescriptors
{

    /// <summary>
    /// Describes one recognised scheduler type: its identifier, the element type of its schedule
    /// values, the flag passed to the value-property factories, and whether the name is partial.
    /// Partial names are kept out of StTypeIdentifiers.
    /// </summary>
    public class TpgTypeItem
    {
        public IIdentifier TypeName { get; internal set; }
        public ElementaryType NativeType { get; internal set; }
        public bool Exceptions { get; internal set; }
        public bool PartialTypeName { get; internal set; }

        public TpgTypeItem(IIdentifier typeName, ElementaryType nativeType, bool exceptions, bool partialTypeName = false)
        {
            TypeName = typeName;
            NativeType = nativeType;
            Exceptions = exceptions;
            PartialTypeName = partialTypeName;
        }
    }

    public class UintTpgTypeDescriptor : TpgTypeDescriptorBase<ushort>, IStTypePropertyGridDescriptor, IStTypeDescriptor, IIdentifiableTypeDescriptor, INumericTypeDescriptor
    {
        public TargetEditor TargetEditors => TargetEditor.PropertyGrid | TargetEditor.Dialog;

        /// <summary>
        /// String-based variant that builds the property through CreateStValueProperty, passing the
        /// item's Exceptions flag. It yields null when the type has no matching item or the item is
        /// not UINT.
        /// </summary>
        public RALROVO.ApplicationModel.Infrastructure.Document.PropertyDefinitionBase CreateValueProperty<Ttarget>(string propname, Type type, Func<Ttarget, string> getter, Action<Ttarget, string> setter) where Ttarget : class
        {
            var tpgItem = FindTpgItemForIdentifier(type.FullNameIdentifier);
            if (tpgItem != null && tpgItem.NativeType.Equals(ElementaryType.Uint))
            {
                return CreateStValueProperty(propname, type, tpgItem.Exceptions, getter, setter);
            }
            return null;
        }

        public RALROVO.ApplicationModel.Infrastructure.Document.PropertyDefinitionBase CreateValueProperty<Ttarget>(string propname, Type type, Func<Ttarget, RALROVO.SharkPLC.ImageParser.Value> getter, Action<Ttarget, object, Func<object, RALROVO.SharkPLC.ImageParser.Value, RALROVO.SharkPLC.ImageParser.Value>> setter) where Ttarget : class
        {
            var tpgItem = FindTpgItemForIdentifier(type.FullNameIdentifier);
            if (tpgItem != null && tpgItem.NativeType.Equals(ElementaryType.Uint))
            {
                // Adapts the typed getter and setter to object targets by casting, and hands the
                // setter SafePackValue as its packing function.
                return CreateValueProperty(propname, type, tpgItem.Exceptions, x => getter((Ttarget)x), (x, val) => setter((Ttarget)x, val, (x2, v2) => SafePackValue(x2, v2)));
            }
            return null;
        }

        /// <summary>
        /// Creates rules only for properties whose metadata is a DeferredReference to an element
        /// with a full name. Inside a callback, the editor unwraps the target to an object array
        /// and receives the rules' getter and the default states.
        /// </summary>
        public SimplePropertyGridRules CreateRules(Type basetype, RALROVO.ApplicationModel.Infrastructure.Document.PropertyDefinitionBase prop)
        {
            if (!(prop.Metadata is DeferredReference) || ((DeferredReference)prop.Metadata).Element?.FullNameIdentifier == null)
                return null;

            return new SimplePropertyGridRules<TimeProgramDefinition<ushort>>
            {
                View = new CustomEditorPropertyViewWrapper<TimeProgramDefinition<ushort>>(new EditablePropertyViewWrapper<TimeProgramDefinition<ushort>>(new SimplePropertyView<TimeProgramDefinition<ushort>>(null, prop), null, null), (pv, x, rules) => { return RALROVO.SharkPLC.IDE.Views.TpgEditor.TpgEditor<ushort>.Create(pv, ((object[])SimplePropertyGrid.UnwrapTarget(x)), rules.Getter, 1, m_DefaultScheduleDescriptions.Value); }, false)
            };
        }

        public SimplePropertyGridRules CreateStRules(Type basetype, RALROVO.ApplicationModel.Infrastructure.Document.PropertyDefinitionBase prop)
        {
            var dref = prop.Metadata as DeferredReference;
            if (dref == null || (DeferredReference)dref == null || ((DeferredReference)dref).Element?.FullNameIdentifier == null)
                return null;

            return new SimplePropertyGridRules<TimeProgramDefinition<ushort>>
            {
                View = CreatePropertyViewForStRules(prop, 1, m_DefaultScheduleDescriptions.Value),
            };
        }

        /// <summary>
        /// Shared by all instances and created once, thread-safely, on first use. The palette
        /// colours tagged TPG_FALSE and TPG_TRUE are read at that moment and then stored as
        /// strings.
        /// </summary>
        private static Lazy<StateDescription<ushort>[]> m_DefaultScheduleDescriptions = new Lazy<StateDescription<ushort>[]>(() =>
           new[]
            {
                new StateDescription<ushort> { Value = 0, Description = "0", Color = RALROVO.SharkPLC.IDE.Resources.ColorPaletteManager.Current.GetTaggedColor("TPG_FALSE").ToString() },
                new StateDescription<ushort> { Value = 1, Description = "1", Color = RALROVO.SharkPLC.IDE.Resources.ColorPaletteManager.Current.GetTaggedColor("TPG_TRUE").ToString() }
            },true);


        public override IEnumerable<IStateDescription> GetDefaultStates()
        {
            return m_DefaultScheduleDescriptions.Value;
        }

        /// <summary>
        /// Dialog editing reuses the property-grid rules unchanged.
        /// </summary>
        public SimplePropertyGridRules CreateDialogRules(Type type, RALROVO.ApplicationModel.Infrastructure.Document.PropertyDefinitionBase p)
        {
            return CreateRules(type, p);
        }

        public SimplePropertyGridRules CreateDialogStRules(Type type, RALROVO.ApplicationModel.Infrastructure.Document.PropertyDefinitionBase p)
        {
            return CreateStRules(type, p);
        }

        /// <summary>
        /// Exposes only items not marked PartialTypeName, which with the default list is all eight.
        /// </summary>
        IEnumerable<IIdentifier> IIdentifiableTypeDescriptor.StTypeIdentifiers => m_KnownTypes.Where(item => !item.PartialTypeName).Select(item => item.TypeName);

        /// <summary>
        /// Always asks for the UINT range, so the range and integer flag are the same for every
        /// described scheduler type.
        /// </summary>
        public void GetNumberRange(out Tuple<double, double> range, out bool isInteger)
        {
            RALROVO.Core.Extensions.TypeExtensions.TryGetVariableNumberRange(ElementaryType.Uint, out range, out isInteger);
        }

        /// <summary>
        /// The default list holds eight scheduler types across library versions v1_0 to v1_3, all
        /// with UINT values. Only the main t19_int_scheduler entries set the exceptions flag; the
        /// _base and _cal variants do not.
        /// </summary>
        public UintTpgTypeDescriptor() : this (new TpgTypeItem[]
        {
            new TpgTypeItem(CanonicalCompoundIdentifier.Create(new[] { "lib","hvac","v1_0","t19_int_scheduler" }, false), ElementaryType.Uint, true),
            new TpgTypeItem(CanonicalCompoundIdentifier.Create(new[] { "lib","hvac","v1_0","t19_int_scheduler_base" }, false), ElementaryType.Uint, false),
            new TpgTypeItem(CanonicalCompoundIdentifier.Create(new[] { "lib","hvac","v1_0","t19_int_scheduler_cal" }, false), ElementaryType.Uint, false),
            new TpgTypeItem(CanonicalCompoundIdentifier.Create(new[] { "lib","hvac","v1_1","t19_int_scheduler" }, false), ElementaryType.Uint, true),
            new TpgTypeItem(CanonicalCompoundIdentifier.Create(new[] { "lib","hvac","v1_1","t19_int_scheduler_base" }, false), ElementaryType.Uint, false),
            new TpgTypeItem(CanonicalCompoundIdentifier.Create(new[] { "lib","hvac","v1_2","t19_int_scheduler" }, false), ElementaryType.Uint, true),
            new TpgTypeItem(CanonicalCompoundIdentifier.Create(new[] { "lib","hvac","v1_2","t19_int_scheduler_base" }, false), ElementaryType.Uint, false),
            new TpgTypeItem(CanonicalCompoundIdentifier.Create(new[] { "lib","hvac","v1_3","t19_int_scheduler" }, false), ElementaryType.Uint, true),
        })
        {

        }
        /// <summary>
        /// Lets callers supply a different item list, which is handed to the base class.
        /// </summary>
        public UintTpgTypeDescriptor(TpgTypeItem[] knownTypes) : base(knownTypes)
        {
        }


    }
}
