/*
 * Describes UINT scheduler types from the lib.hvac namespaces for the property grid, building on
 * TpgTypeDescriptorBase<ushort>. The default constructor registers the known identifiers tagged
 * ElementaryType.Uint, and both CreateValueProperty overloads build a property only when the
 * looked-up item's NativeType is Uint, passing its Exceptions to the base builders.
 * GetDefaultStates offers two preset states, 0 and 1, coloured from the current palette. Grid
 * rules come from the base class and are reused for dialogs.
 */
using System;
using System.Collections.Generic;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.IDE.Resources;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.ApplicationModel;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.IDE.Definitions.View.STTypePropertyGridRules;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;

namespace RALROVO.SharkPLC.IDE.Definitions.View.STTypePropertyGridRules
{
    public partial class UintTpgTypeDescriptor : TpgTypeDescriptorBase<ushort>, ITypePropertyGridDescriptor
    {
        /// <summary>
        /// Version prefixes; entries under v1_0 and v1_1 are distinct identifiers and are matched
        /// separately.
        /// </summary>
        private static readonly IIdentifier m_NamespaceV10 = CanonicalCompoundIdentifier.Create((IEnumerable<string>) new string[3] { "lib", "hvac", "v1_0" });
        private static readonly IIdentifier m_NamespaceV11 = CanonicalCompoundIdentifier.Create((IEnumerable<string>) new string[3] { "lib", "hvac", "v1_1" });

        /// <summary>
        /// A new array is built on every read, so the colours reflect ColorPaletteManager.Current
        /// at the time GetDefaultStates is called.
        /// </summary>
        private static ScheduleStateDescription<ushort>[] DefaultScheduleDescription
        {
            get
            {
                // Value 0 takes the colour tagged TPG_FALSE and value 1 the colour tagged
                // TPG_TRUE, each stored as its string form.
                return new ScheduleStateDescription<ushort>[2]
        {
          new ScheduleStateDescription<ushort>()
          {
            Value = (ushort) 0,
            Description = "0",
            Color = ColorPaletteManager.Current.GetTaggedColor("TPG_FALSE").ToString()
          },
          new ScheduleStateDescription<ushort>()
          {
            Value = (ushort) 1,
            Description = "1",
            Color = ColorPaletteManager.Current.GetTaggedColor("TPG_TRUE").ToString()
          }
        };
            }
        }

        /// <summary>
        /// Flags combined, so both runtime and dialog editors use this descriptor.
        /// </summary>
        public TargetEditor TargetEditors
        {
            get
            {
                return TargetEditor.Runtime | TargetEditor.Dialog;
            }
        }

        /// <summary>
        /// t19_int_scheduler and t19_int_scheduler_base exist under both versions, while
        /// t19_int_scheduler_cal exists only under v1_0, giving five entries.
        /// </summary>
        public UintTpgTypeDescriptor()
        : this(new TpgTypeItem[5] { new TpgTypeItem(CanonicalCompoundIdentifier.Create(m_NamespaceV10, (IIdentifier) CanonicalIdentifier.Create("t19_int_scheduler")), ElementaryType.Uint, true, false), new TpgTypeItem(CanonicalCompoundIdentifier.Create(m_NamespaceV10, (IIdentifier) CanonicalIdentifier.Create("t19_int_scheduler_base")), ElementaryType.Uint, false, false), new TpgTypeItem(CanonicalCompoundIdentifier.Create(m_NamespaceV11, (IIdentifier) CanonicalIdentifier.Create("t19_int_scheduler")), ElementaryType.Uint, true, false), new TpgTypeItem(CanonicalCompoundIdentifier.Create(m_NamespaceV11, (IIdentifier) CanonicalIdentifier.Create("t19_int_scheduler_base")), ElementaryType.Uint, false, false), new TpgTypeItem(CanonicalCompoundIdentifier.Create(m_NamespaceV10, (IIdentifier) CanonicalIdentifier.Create("t19_int_scheduler_cal")), ElementaryType.Uint, false, false) })
        {

        }

        public UintTpgTypeDescriptor(TpgTypeItem[] knownTypes)
        : base(knownTypes)
        {

        }

        public PropertyDefinitionBase CreateValueProperty<Ttarget>(string propname, Type type, Func<Ttarget, string> getter, Action<Ttarget, string> setter) where Ttarget : class
        {
            TpgTypeItem tpgItemForIdentifier = this.FindTpgItemForIdentifier(type.FullNameIdentifier);
            // An unregistered type, or an entry tagged with another elementary type, yields null
            // instead of a property.
            if (tpgItemForIdentifier != null && ((object) tpgItemForIdentifier.NativeType).Equals((object) ElementaryType.Uint))
                return this.CreateStValueProperty<Ttarget>(propname, type, tpgItemForIdentifier.Exceptions, getter, setter);
            return (PropertyDefinitionBase) null;
        }

        public PropertyDefinitionBase CreateValueProperty<Ttarget>(string propname, Type type, Func<Ttarget, Value> getter, Action<Ttarget, object, Func<object, Value, Value>> setter) where Ttarget : class
        {
            TpgTypeItem tpgItemForIdentifier = this.FindTpgItemForIdentifier(type.FullNameIdentifier);
            // The setter is always handed SafePackValue for packing, and the object-based
            // delegates cast back to Ttarget, so the target the base passes in must be a Ttarget.
            if (tpgItemForIdentifier != null && ((object) tpgItemForIdentifier.NativeType).Equals((object) ElementaryType.Uint))
                return this.CreateValueProperty(propname, type, tpgItemForIdentifier.Exceptions, (Func<object, Value>) (x => getter((Ttarget) x)), (Action<object, object>) ((x, val) => setter((Ttarget) x, val, (Func<object, Value, Value>) SafePackValue)));
            return (PropertyDefinitionBase) null;
        }

        /// <summary>
        /// Returns the freshly built two-element array from DefaultScheduleDescription.
        /// </summary>
        public override IEnumerable<IScheduleStateDescription> GetDefaultStates()
        {
            return (IEnumerable<IScheduleStateDescription>) UintTpgTypeDescriptor.DefaultScheduleDescription;
        }

        /// <summary>
        /// Dialog rules match the runtime rules, and CreateDialogStRules below mirrors
        /// CreateStRules.
        /// </summary>
        public SimplePropertyGridRules CreateDialogRules(Type type, PropertyDefinitionBase p)
        {
            return this.CreateRules(type, p);
        }

        public SimplePropertyGridRules CreateDialogStRules(Type type, PropertyDefinitionBase p)
        {
            return this.CreateStRules(type, p);
        }
    }
}
