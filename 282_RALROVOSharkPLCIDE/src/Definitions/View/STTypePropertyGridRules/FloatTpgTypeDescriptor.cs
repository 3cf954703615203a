/*
 * Describes REAL scheduler types from the lib.hvac namespaces for the property grid, building on
 * TpgTypeDescriptorBase<float>. The default constructor registers the known identifiers, each
 * tagged ElementaryType.Real. Both CreateValueProperty overloads look up the type's full name with
 * FindTpgItemForIdentifier and build a property only when the found item's NativeType is Real,
 * passing its Exceptions on to the base builders. Grid rules come from the base CreateRules and
 * CreateStRules, and the dialog variants reuse them.
 */
using System;
using System.Collections.Generic;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.ApplicationModel;
using RALROVO.SharkPLC.IDE.Views.TpgEditor;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.IDE.Definitions.View.STTypePropertyGridRules;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;

namespace RALROVO.SharkPLC.IDE.Definitions.View.STTypePropertyGridRules
{
    public partial class FloatTpgTypeDescriptor : TpgTypeDescriptorBase<float>, ITypePropertyGridDescriptor
    {
        /// <summary>
        /// One shared empty array, so GetDefaultStates yields an empty sequence rather than null.
        /// </summary>
        private static readonly ScheduleStateDescription<float>[] DefaultScheduleStates = new ScheduleStateDescription<float>[0];
        private static readonly IIdentifier m_NamespaceV10 = CanonicalCompoundIdentifier.Create(new string[] { "lib", "hvac", "v1_0" });
        private static readonly IIdentifier m_NamespaceV11 = CanonicalCompoundIdentifier.Create(new string[] { "lib", "hvac", "v1_1" });

        public TargetEditor TargetEditors
        {
            get
            {
                // Flags combined, so this descriptor serves both the runtime grid and dialogs.
                return TargetEditor.Runtime | TargetEditor.Dialog;
            }
        }

        /// <summary>
        /// t18_real_scheduler is registered under v1_0 and v1_1, but t18_real_scheduler_base only
        /// under v1_0, so lib.hvac.v1_1.t18_real_scheduler_base finds no entry.
        /// </summary>
        public FloatTpgTypeDescriptor()
          : this(new TpgTypeItem[] { new TpgTypeItem(CanonicalCompoundIdentifier.Create(m_NamespaceV10, (IIdentifier) CanonicalIdentifier.Create("t18_real_scheduler")), ElementaryType.Real, true, false), new TpgTypeItem(CanonicalCompoundIdentifier.Create(m_NamespaceV10, (IIdentifier) CanonicalIdentifier.Create("t18_real_scheduler_base")), ElementaryType.Real, false, false), new TpgTypeItem(CanonicalCompoundIdentifier.Create(m_NamespaceV11, (IIdentifier) CanonicalIdentifier.Create("t18_real_scheduler")), ElementaryType.Real, true, false) })
        {

        }

        public FloatTpgTypeDescriptor(TpgTypeItem[] knownTypes)
          : base(knownTypes)
        {

        }

        public PropertyDefinitionBase CreateValueProperty<Ttarget>(string propname, Type type, Func<Ttarget, string> getter, Action<Ttarget, string> setter) where Ttarget : class
        {
            TpgTypeItem tpgItemForIdentifier = this.FindTpgItemForIdentifier(type.FullNameIdentifier);
            // NativeType is compared through object Equals; an unknown type or one tagged with
            // another elementary type gives null.
            if (tpgItemForIdentifier != null && ((object) tpgItemForIdentifier.NativeType).Equals((object) ElementaryType.Real))
                return this.CreateStValueProperty<Ttarget>(propname, type, tpgItemForIdentifier.Exceptions, getter, setter);
            return null;
        }

        public PropertyDefinitionBase CreateValueProperty<Ttarget>(string propname, Type type, Func<Ttarget, Value> getter, Action<Ttarget, object, Func<object, Value, Value>> setter) where Ttarget : class
        {
            TpgTypeItem tpgItemForIdentifier = this.FindTpgItemForIdentifier(type.FullNameIdentifier);
            // The object-based delegates cast back to Ttarget, so the object the base passes in
            // must be a Ttarget or the cast throws; the setter always receives SafePackValue as
            // its packing function.
            if (tpgItemForIdentifier != null && ((object) tpgItemForIdentifier.NativeType).Equals((object) ElementaryType.Real))
                return this.CreateValueProperty(propname, type, tpgItemForIdentifier.Exceptions, (Func<object, Value>) (x => getter((Ttarget) x)), (Action<object, object>) ((x, val) => setter((Ttarget) x, val, (Func<object, Value, Value>) SafePackValue)));
            return (PropertyDefinitionBase) null;
        }

        /// <summary>
        /// Unlike the UINT descriptor, no preset states are offered for REAL schedules.
        /// </summary>
        public override IEnumerable<IScheduleStateDescription> GetDefaultStates()
        {
            return (IEnumerable<IScheduleStateDescription>)FloatTpgTypeDescriptor.DefaultScheduleStates;
        }

        /// <summary>
        /// Dialog rules are the runtime rules, and CreateDialogStRules reuses CreateStRules the
        /// same way.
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
