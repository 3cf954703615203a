/*
 * Describes boolean scheduler types for the property grid and the ST editor. It registers three
 * known type identifiers, each mapped to ElementaryType.Bool. Its value-property and rule
 * factories look up a type by full name and build a property only when the matching entry is a
 * Bool type. The schedule defaults are two states, true and false, coloured from the current
 * palette.
 */
using System;
using System.Collections.Generic;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.IDE.Resources;
using RALROVO.SharkPLC.IDE.Views.TpgEditor;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;

namespace RALROVO.SharkPLC.IDE.Definitions.View.STTypePropertyGridRules
{
    public partial class BoolTpgTypeDescriptor : TpgTypeDescriptorBase<bool>,
                                         ITypePropertyGridDescriptor
    {
        /// <summary>
        /// The flags are OR-combined, so this descriptor applies to both the ST editor and the TPG
        /// editor.
        /// </summary>
        public TargetEditor TargetEditors { get { return TargetEditor.ST | TargetEditor.TPG; } }

       
        /// <summary>
        /// These are prefixes for the known-type identifiers built in the default constructor; the
        /// version segments tell the v1_0 and v1_1 libraries apart.
        /// </summary>
        private static readonly IIdentifier m_NamespaceV10 = CanonicalCompoundIdentifier.Create(new[] { "lib", "hvac", "v1_0" }, false);
        private static readonly IIdentifier m_NamespaceV11 = CanonicalCompoundIdentifier.Create(new[] { "lib", "hvac", "v1_1" }, false);

        /// <summary>
        /// A new array is built on each read, so the colours come from whichever palette is current
        /// at that moment.
        /// </summary>
        private static ScheduleStateDescription<bool>[] DefaultScheduleDescription
        {
            get
            {
                return new[]
                {
                    new ScheduleStateDescription<bool>
                    {
                        Value = true,
                        Description = "True",
                        Color = ColorPaletteManager.Current.GetTaggedColor("TPG_TRUE").ToString()
                    },
                    new ScheduleStateDescription<bool>
                    {
                        Value = false,
                        Description = "False",
                        Color = ColorPaletteManager.Current.GetTaggedColor("TPG_FALSE").ToString()
                    }
                };
            }
        }

        /// <summary>
        /// The v1_0 base type is the only entry with exceptions set to false; the lookup result's
        /// Exceptions flag is passed on when the value property is created.
        /// </summary>
        public BoolTpgTypeDescriptor() : this(
            new[] {
                new TpgTypeItem(CanonicalCompoundIdentifier.Create(m_NamespaceV10, CanonicalIdentifier.Create("t17_boolean_scheduler")), ElementaryType.Bool, true),
                new TpgTypeItem(CanonicalCompoundIdentifier.Create(m_NamespaceV10, CanonicalIdentifier.Create("t17_boolean_scheduler_base")), ElementaryType.Bool, false),
                new TpgTypeItem(CanonicalCompoundIdentifier.Create(m_NamespaceV11, CanonicalIdentifier.Create("t17_boolean_scheduler")), ElementaryType.Bool, true),
                })
        {
        }

        public BoolTpgTypeDescriptor(TpgTypeItem[] knownTypes) : base(knownTypes)
        {
        }
        
        /// <summary>
        /// Returns null when the type is not among the known items or its entry does not map to
        /// Bool, so callers must handle null.
        /// </summary>
        public PropertyDefinitionBase CreateValueProperty<Ttarget>(String propname, Type type, Func<Ttarget, String> getter,
                                                         Action<Ttarget, String> setter) where Ttarget : class
        {
            var typeInfo = FindTpgItemForIdentifier(type.FullNameIdentifier);

            if (typeInfo != null && typeInfo.NativeType.Equals(ElementaryType.Bool))
                return CreateStValueProperty(propname, type, typeInfo.Exceptions, getter, setter);
            return null;
        }
        
        public PropertyDefinitionBase CreateValueProperty<Ttarget>(String propname, Type type, Func<Ttarget, RALROVO.SharkPLC.ImageParser.Value> getter,
                                                         Action<Ttarget, object, Func<object, RALROVO.SharkPLC.ImageParser.Value, RALROVO.SharkPLC.ImageParser.Value>> setter) where Ttarget : class
        {
            var typeInfo = FindTpgItemForIdentifier(type.FullNameIdentifier);

            // The typed getter and setter are wrapped as object-based delegates that cast the
            // target to Ttarget. The setter also receives SafePackValue as its packing function.
            if (typeInfo != null && typeInfo.NativeType.Equals(ElementaryType.Bool))
                return CreateValueProperty(propname, type, typeInfo.Exceptions,

                    new Func<object, RALROVO.SharkPLC.ImageParser.Value>(x => getter((Ttarget)x)),
                    new Action<object, object>((x, val) => setter((Ttarget)x, val, SafePackValue)));
            return null;
        }

        #region ITimePropertyDescriptor Members

        /// <summary>
        /// Both default states come from DefaultScheduleDescription, so the palette colours are
        /// read again on each call.
        /// </summary>
        public override IEnumerable<IScheduleStateDescription> GetDefaultStates()
        {
            return DefaultScheduleDescription;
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
    }
}
