/*
 * Gives the IDE's editor behaviour for the core-library alarm memory function blocks bd49, bd50,
 * bd56 and bd57, with bd56 and bd57 listed for both v1_0 and v1_1. A type is handled when its full
 * identifier equals one of these six entries. Its values are then edited as strings through a
 * dialog, using rules shared with the property grid. The state view offers five states whose
 * values equal the public state constants. That table is built lazily once, shared across
 * instances, and handed out as clones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.STLib;
using STLib = RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;

namespace RALROVO.SharkPLC.IDE.Definitions.StTypeDescriptors
{
    /// <summary>
    /// Performs custom configurations for the alarm memory function block values of the core library
    /// </summary>
    public class AlarmTypeDescriptor : IStTypePropertyGridDescriptor, IStTypeStateMappingsDescriptor
    {
        /// <summary>
        /// Every entry sets AndMask equal to Value, so Normal carries a zero mask as well as a zero
        /// value. Lazy builds the array once, on first use.
        /// </summary>
        protected static Lazy<IStateMapping[]> m_DefaultStateMappings = new Lazy<IStateMapping[]>(() => new IStateMapping[]
                {
                    new StateMapping()
                    {
                        // Normal is the entry flagged IsDefaultState; the other four leave that
                        // property unset.
                        MappingType = StateMappingType.Value,
                        Value = 0x000,
                        AndMask = 0x0000,
                        Text = "Normal",
                        IsDefaultState = true
                    },
                    new StateMapping()
                    {
                        MappingType = StateMappingType.Value,
                        Value = 0x500,
                        AndMask = 0x0500,
                        Text = "Active"
                    },
                    new StateMapping()
                    {
                        MappingType = StateMappingType.Value,
                        Value = 0x700,
                        AndMask = 0x0700,
                        Text = "Active Acknowledged"
                    },
                    new StateMapping()
                    {
                        MappingType = StateMappingType.Value,
                        Value = 0x400,
                        AndMask = 0x0400,
                        Text = "Memory"
                    },
                    new StateMapping()
                    {
                        MappingType = StateMappingType.Value,
                        Value = 0x600,
                        AndMask = 0x0600,
                        Text = "Memory Acknowledged"
                    }
                }  );

        /// <summary>
        /// Matching is by exact identifier, so each library version needs its own entry. bd56 and
        /// bd57 appear for both v1_0 and v1_1, while bd49 and bd50 are listed only for v1_0.
        /// </summary>
        private static readonly IEnumerable<IIdentifier> m_StTypeIdentifiers = new[]
        {
            CanonicalCompoundIdentifier.Create(new[] { "lib", "core", "v1_0", "bd49_singlealarmmemory", }, false),
            CanonicalCompoundIdentifier.Create(new[] { "lib", "core", "v1_0", "bd50_alarm_memory", }, false),
            CanonicalCompoundIdentifier.Create(new[] { "lib", "core", "v1_0", "bd56_singlealarmmemorydelay", }, false),
            CanonicalCompoundIdentifier.Create(new[] { "lib", "core", "v1_0", "bd57_alarmmemoryext", }, false),
            CanonicalCompoundIdentifier.Create(new[] { "lib", "core", "v1_1", "bd56_singlealarmmemorydelay", }, false),
            CanonicalCompoundIdentifier.Create(new[] { "lib", "core", "v1_1", "bd57_alarmmemoryext", }, false),
        };

        /// <summary>
        /// The alarm is Normal State
        /// </summary>
        public const int NormalState = 0x0000;

        /// <summary>
        /// The alarm is in Active State.
        /// </summary>
        public const int ActiveState = 0x0500;

        /// <summary>
        /// The alarm is in Active Accknoledged State.
        /// </summary>
        public const int ActiveAcknowledgedState = 0x0700;


        /// <summary>
        /// The alarm is in Memory State.
        /// </summary>
        public const int MemoryState = 0x0400;

        /// <summary>
        /// The alarm is in Memory Accknoledged State.
        /// </summary>
        public const int MemoryAcknowledgedState = 0x0600;

        /// <summary>
        /// Editing targets the dialog; the dialog rule methods at the end return the same rules as
        /// the grid methods.
        /// </summary>
        public TargetEditor TargetEditors => TargetEditor.Dialog;

        public IEnumerable<IIdentifier> StTypeIdentifiers => m_StTypeIdentifiers;

        /// <summary>
        /// Example: a type whose identifier is made of lib, core, v1_1 and bd57_alarmmemoryext
        /// matches the sixth entry and returns true. A v1_1 bd49 type matches none and returns
        /// false.
        /// </summary>
        public bool Match(STLib.Type type) => StTypeIdentifiers.Any(identifier => identifier.Equals(type.FullNameIdentifier));


        public PropertyDefinitionBase CreateValueProperty<Ttarget>(string propname, STLib.Type type, Func<Ttarget, Value> getter, Action<Ttarget, object, Func<object, Value, Value>> setter)
            where Ttarget : class
        {
            // Returns null, so Value-based accessors yield no property; callers get one only
            // through the string overload.
            return null;
        }

        public PropertyDefinitionBase CreateValueProperty<Ttarget>(string propname, STLib.Type type, Func<Ttarget, string> getter, Action<Ttarget, string> setter)
            where Ttarget : class
        {
            // The resulting property reads and writes the value as a string through the supplied
            // delegates. It is linked to the library element of the type's base type.
            return new TemporaryPropertyDefinition<string, Ttarget>(propname, x => getter(x), (Ttarget x, string value) => setter(x, value),
                LibraryElementReference.Create(type.GetTypeBaseType()));
        }

        public SimplePropertyGridRules CreateRules(STLib.Type type, PropertyDefinitionBase p)
        {
            // Builds an editable string view around a SimplePropertyView whose two constructor
            // arguments are null, with no reset wrapper.
            return new SimplePropertyGridRules<string>
            {
                View = new EditablePropertyViewWrapper<string>(
                        new SimplePropertyView<string>(null, null),
                        null, null)
            };
        }

        public SimplePropertyGridRules CreateStRules(STLib.Type type, PropertyDefinitionBase p)
        {
            var view = new EditablePropertyViewWrapper<string>(
                new SimplePropertyView<string>(null, null),
                null, null);

            // When HidePropertyViewResetWrapper is set on p, the bare editable view is used;
            // otherwise it is wrapped in ResetPropertyViewWrapper. The explicit cast lets both
            // conditional branches share the SimplePropertyView<string> type.
            var result = new SimplePropertyGridRules<string>
            {
                View = MetadataPropertiesDebug.HidePropertyViewResetWrapper.Get(p)
                        ? (SimplePropertyView<string>)view
                        : new ResetPropertyViewWrapper<string>(view)
            };

            return result;
        }

        /// <summary>
        /// Both overloads ignore their argument and return a fresh array on each call. Changing the
        /// returned array therefore never reorders or replaces entries in the shared table.
        /// </summary>
        public IEnumerable<IStateMapping> GetDefaultStateMappings(STLib.Type type) => m_DefaultStateMappings.Value.Select(mapping => mapping.Clone() as IStateMapping).ToArray();

        public IEnumerable<IStateMapping> GetDefaultStateMappings(IIdentifier typeIdentifier) => m_DefaultStateMappings.Value.Select(mapping => mapping.Clone() as IStateMapping).ToArray();


        public SimplePropertyGridRules CreateDialogRules(STLib.Type type, PropertyDefinitionBase p) => CreateRules(type, p);

        /// <summary>
        /// As with CreateDialogRules, ST dialog rules are simply the ST grid rules.
        /// </summary>
        public SimplePropertyGridRules CreateDialogStRules(STLib.Type type, PropertyDefinitionBase p) => CreateStRules(type, p);
    }
}
