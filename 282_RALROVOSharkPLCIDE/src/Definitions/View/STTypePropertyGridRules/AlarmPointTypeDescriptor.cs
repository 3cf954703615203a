/*
 * Supplies property-grid behavior for the structured-text type whose full name is the compound
 * identifier alarms, v1_0, alarmpoint. Match picks out that type, and the string overload of
 * CreateValueProperty then builds a string-valued property, while the Value-based overload returns
 * null. The rule factories give a string view that can be edited, and the ST variants also wrap
 * that view so it can be reset. The dialog variants reuse the same rules.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.View.STTypePropertyGridRules
{
    using RALROVO.ApplicationModel.Infrastructure.Document;
    using RALROVO.ApplicationModel.View.SimplePropertyGrid;
    using RALROVO.SharkPLC.Compiler;
    using RALROVO.SharkPLC.Compiler.Backend;
    using RALROVO.SharkPLC.Compiler.STLib;
    using RALROVO.SharkPLC.Compiler.Utilities;
    using RALROVO.SharkPLC.ExecutableImage;
    using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
    using RALROVO.SharkPLC.ImageParser;
    using System;

    public class AlarmPointTypeDescriptor : ITypePropertyGridDescriptor
    {
        /// <summary>
        /// Built once and shared; Match compares the full name of every candidate type against this
        /// identifier.
        /// </summary>
        private static readonly IIdentifier m_AlarmPointIdentifier = CanonicalCompoundIdentifier.Create(
            new[] { "alarms", "v1_0", "alarmpoint" },
            false
            );

        public TargetEditor TargetEditors { get { return TargetEditor.None; } }
        public PropertyDefinitionBase CreateValueProperty<Ttarget>(string propname, RALROVO.SharkPLC.Compiler.STLib.Type type, Func<Ttarget, Value> getter, Action<Ttarget, object, Func<object, Value, Value>> setter) where Ttarget : class
        {
            return null;
        }

        public PropertyDefinitionBase CreateValueProperty<Ttarget>(string propname, RALROVO.SharkPLC.Compiler.STLib.Type type, Func<Ttarget, String> getter, Action<Ttarget, String> setter) where Ttarget : class
        {
            // The declaration refers to the base type of the given type, not to the type itself.
            var basetype = BackendHelpers.GetTypeBaseType(type);
            var vardecl = LibraryElementReference.Create(basetype);
            // The lambdas pass straight through to the caller's getter and setter, so the property
            // reads and writes plain strings.
            return new TemporaryPropertyDefinition<String, Ttarget>(
                propname,
                x => getter(x),
                (x, value) => setter(x, value),
                vardecl
            );
        }

        public bool Match(RALROVO.SharkPLC.Compiler.STLib.Type type)
        {
            var typeNa = type.FullNameIdentifier;
            // Only an equal identifier matches; any other full name is rejected.
            return m_AlarmPointIdentifier.Equals(typeNa);
        }

        public SimplePropertyGridRules CreateRules(RALROVO.SharkPLC.Compiler.STLib.Type type, PropertyDefinitionBase p)
        {
            var rules = new SimplePropertyGridRules<String>
            {
                View = new EditablePropertyViewWrapper<String>(new SimplePropertyView<String>())
            };
            return rules;
        }

        public SimplePropertyGridRules CreateStRules(RALROVO.SharkPLC.Compiler.STLib.Type type, PropertyDefinitionBase p)
        {
            var rules = new SimplePropertyGridRules<String>
            {
                View = new ResetPropertyViewWrapper<String>(new EditablePropertyViewWrapper<String>(new SimplePropertyView<String>()))
            };
            return rules;
        }

        public SimplePropertyGridRules CreateDialogRules(RALROVO.SharkPLC.Compiler.STLib.Type type, PropertyDefinitionBase p)
        {
            // Dialogs get the same view as the grid.
            return CreateRules(type, p);
        }

        public SimplePropertyGridRules CreateDialogStRules(RALROVO.SharkPLC.Compiler.STLib.Type type, PropertyDefinitionBase p)
        {
            return CreateStRules(type, p);
        }
    }
}
