/*
 * Configures how the IDE edits and shows values of the alarms v1_0 alarmpoint type. Match compares
 * a compiled type's full identifier with the single stored one. The CreateValueProperty overloads
 * and the rule methods then build a string-valued property and its view. GetDefaultStateMappings
 * supplies five named states: Normal, Active, Active Acknowledged, Memory and Memory Acknowledged.
 * The state table is built lazily once, shared by all instances, and handed out only through
 * Clone() results. The dialog rule methods reuse the grid rules, so both editors get the same
 * view.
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
    /// Performs custom configurations for Alarms.Alarm.alarmpoint values
    /// </summary>
    public class AlarmPointTypeDescriptor : IStTypePropertyGridDescriptor, IStTypeStateMappingsDescriptor
    {
        /// <summary>
        /// Shared by every instance and built on the first read of Value; Lazy&lt;T&gt; in its
        /// default mode runs the factory only once, even under concurrent access. Each entry's
        /// Value equals the matching public state constant below. Callers receive the entries in
        /// this array order, with Memory listed before Memory Acknowledged.
        /// </summary>
        protected static Lazy<IStateMapping[]> m_DefaultStateMappings = new Lazy<IStateMapping[]>(() => new IStateMapping[]
                {
                    new StateMapping()
                    {
                        // Normal is the only one of the five entries with IsDefaultState set.
                        MappingType = StateMappingType.Value,
                        Value = 0,
                        AndMask = 0,
                        Text = "Normal",
                        IsDefaultState = true
                    },
                    new StateMapping()
                    {
                        MappingType = StateMappingType.Value,
                        Value = 1,
                        AndMask = 1,
                        Text = "Active"
                    },
                    new StateMapping()
                    {
                        MappingType = StateMappingType.Value,
                        Value = 2,
                        AndMask = 2,
                        Text = "Active Acknowledged"
                    },
                    new StateMapping()
                    {
                        MappingType = StateMappingType.Value,
                        Value = 4,
                        AndMask = 4,
                        Text = "Memory"
                    },
                    new StateMapping()
                    {
                        MappingType = StateMappingType.Value,
                        Value = 3,
                        AndMask = 3,
                        Text = "Memory Acknowledged"
                    }
                }  );

        /// <summary>
        /// Holds a single identifier, so Match accepts exactly one type.
        /// </summary>
        private static readonly IEnumerable<IIdentifier> m_StTypeIdentifiers = new[]
        {
            CanonicalCompoundIdentifier.Create(new[] { "alarms", "v1_0", "alarmpoint", }, false),
        };

        /// <summary>
        /// The alarm is Normal State
        /// </summary>
        public const int NormalState = 0;

        /// <summary>
        /// The alarm is in Active State.
        /// </summary>
        public const int ActiveState = 0x01;

        /// <summary>
        /// The alarm is in Active Accknoledged State.
        /// </summary>
        public const int ActiveAcknowledgedState = 0x02;

        /// <summary>
        /// The alarm is in Memory State.
        /// </summary>
        public const int MemoryState = 0x04;

        /// <summary>
        /// The alarm is in Memory Accknoledged State.
        /// </summary>
        public const int MemoryAcknowledgedState = 0x03;

        public TargetEditor TargetEditors => TargetEditor.Dialog;

        public IEnumerable<IIdentifier> StTypeIdentifiers => m_StTypeIdentifiers;

        /// <summary>
        /// True when any listed identifier Equals the type's FullNameIdentifier; with one entry
        /// this is a single comparison.
        /// </summary>
        public bool Match(STLib.Type type) => StTypeIdentifiers.Any(identifier => identifier.Equals(type.FullNameIdentifier));


        public PropertyDefinitionBase CreateValueProperty<Ttarget>(string propname, STLib.Type type, Func<Ttarget, Value> getter, Action<Ttarget, object, Func<object, Value, Value>> setter)
            where Ttarget : class
        {
            // Accessors that work on Value objects produce no property definition; only the string
            // overload below builds one.
            return null;
        }

        public PropertyDefinitionBase CreateValueProperty<Ttarget>(string propname, STLib.Type type, Func<Ttarget, string> getter, Action<Ttarget, string> setter)
            where Ttarget : class
        {
            // Wraps the getter and setter in lambdas of the delegate shapes
            // TemporaryPropertyDefinition takes. The property is tied to a library reference for
            // the type's base type, not the type itself.
            return new TemporaryPropertyDefinition<string, Ttarget>(propname, x => getter(x), (Ttarget x, string value) => setter(x, value),
                LibraryElementReference.Create(type.GetTypeBaseType()));
        }

        public SimplePropertyGridRules CreateRules(STLib.Type type, PropertyDefinitionBase p)
        {
            // A plain editable string view, with no ResetPropertyViewWrapper, unlike
            // CreateStRules.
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

            // The cast gives both branches of the conditional a common type. A
            // ResetPropertyViewWrapper is added unless p's HidePropertyViewResetWrapper metadata
            // is set.
            var result = new SimplePropertyGridRules<string>
            {
                View = MetadataPropertiesDebug.HidePropertyViewResetWrapper.Get(p)
                        ? (SimplePropertyView<string>)view
                        : new ResetPropertyViewWrapper<string>(view)
            };

            return result;
        }

        /// <summary>
        /// The type argument is not consulted. Every call returns a new array of clones of the same
        /// five mappings; a clone that is not an IStateMapping would appear as null because of the
        /// as cast.
        /// </summary>
        public IEnumerable<IStateMapping> GetDefaultStateMappings(STLib.Type type) => m_DefaultStateMappings.Value.Select(mapping => mapping.Clone() as IStateMapping).ToArray();

        public IEnumerable<IStateMapping> GetDefaultStateMappings(IIdentifier typeIdentifier) => m_DefaultStateMappings.Value.Select(mapping => mapping.Clone() as IStateMapping).ToArray();


        /// <summary>
        /// Dialog editing, the target declared by TargetEditors, reuses the grid rules unchanged.
        /// </summary>
        public SimplePropertyGridRules CreateDialogRules(STLib.Type type, PropertyDefinitionBase p) => CreateRules(type, p);

        public SimplePropertyGridRules CreateDialogStRules(STLib.Type type, PropertyDefinitionBase p) => CreateStRules(type, p);
    }
}
