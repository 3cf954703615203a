/*
 * Presents the time-program value of an ST type in a property grid as a TimeProgramDefinition<T>,
 * for types that match a list of known TPG type entries. Two property factories work on different
 * sources: one reads a packed Value and the other reads an ST definition string. Each getter
 * caches the converted definition on the target together with its source and state descriptions,
 * and rebuilds it only when one of them changes; each setter clears that cache before writing
 * back. State descriptions are read from metadata on the target, or built from defaults, and are
 * written back on set. Schedule and exception limits come from the sizes of the array fields named
 * TpgValue and Exceptions.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Views.TpgEditor;
using RALROVO.SharkPLC.ImageParser;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions.StTypeDescriptors
{
    public partial class TpgTypeDescriptorBase<T> : IStTypeTpgDescriptor, IStTypeDescriptor
    {
        /// <summary>
        /// Known TPG type entries to match against; when null or empty, no type matches.
        /// </summary>
        protected TpgTypeItem[] m_KnownTypes;

        private InitialValueResolver m_InitialValueResolver = new InitialValueResolver();

        public TpgTypeDescriptorBase(TpgTypeItem[] knownTypes) {
            m_KnownTypes = knownTypes;
        }

        /// <summary>
        /// Returns the first entry in array order that matches, so the order of entries decides
        /// between overlapping ones. A non-partial entry needs full identifier equality. A partial
        /// entry matches as a case-insensitive prefix, so an entry named Tpg matches an identifier
        /// TpgBool.
        /// </summary>
        protected TpgTypeItem FindTpgItemForIdentifier(IIdentifier identifier) {
            if (m_KnownTypes == null || m_KnownTypes.Length == 0) { return null; }
            // Lowercased once here so each partial entry only needs its own name lowercased.
            string lcTypeName = identifier.Value.ToLowerInvariant();
            for (int i = 0; i < m_KnownTypes.Length; i++) {
                if (m_KnownTypes[i].PartialTypeName == false) {
                    if (m_KnownTypes[i].TypeName.Equals(identifier)) { return m_KnownTypes[i]; }
                    continue;
                }
                if (lcTypeName.StartsWith(m_KnownTypes[i].TypeName.Value.ToLowerInvariant())) { return m_KnownTypes[i]; }
            }
            return null;
        }

        public bool Match(Compiler.STLib.Type basetype) {
            return FindTpgItemForIdentifier(basetype.FullNameIdentifier) != null;
        }

        /// <summary>
        /// Builds a property whose getter turns the Value from getter into a definition and caches
        /// it. The cache is reused only if the Value is the same reference and the state
        /// description array is the same reference as last time. Because GetTpgDesc builds a new
        /// default array on each call when the metadata holds none, that case counts as a change
        /// and the definition is rebuilt.
        /// </summary>
        protected PropertyDefinitionBase<TimeProgramDefinition<T>> CreateValueProperty(string propname, Compiler.STLib.Type type, bool exceptions, Func<object, Value> getter, Action<object, object> setter) {
            return new TemporaryPropertyDefinition<TimeProgramDefinition<T>, object>(propname, (object x) => {
                var cached = TpgCacheProperty.Get(x);
                Value v = getter(x);
                var stateDescriptions = GetTpgDesc(x, fillDefault: true);
                TimeProgramDefinition<T> result = cached?.Item1;
                if (cached == null || !Object.ReferenceEquals(cached.Item2,v) || cached.Item3 != stateDescriptions) {
                    // With no stored Value there is nothing to convert, so an empty definition is
                    // created from default(T), sized by the type's field limits; it is a base
                    // program unless exceptions is set.
                    if (v == null) {
                        result = TimeProgramDefinition<T>.Create(default(T), isBase: !exceptions, maxSchedulesCount: GetMaxSchedulesCount(type), GetMaxExceptionsCount(type), stateDescriptions);
                    } else {
                        result = TimeProgramDefinitionHelpers.Convert<T>(v, stateDescriptions);
                    }
                    TpgCacheProperty.Set(x, Tuple.Create<TimeProgramDefinition<T>, Value, PersistentStateDescription[]>(result, v, stateDescriptions));
                }
                return result;
            }, (object x, TimeProgramDefinition<T> value) => {
                // The cache is cleared before writing, so the next get converts the newly stored
                // value instead of returning the stale definition.
                TpgCacheProperty.Set(x, PropertyDefinitionBase.UnsetValue);
                setter(x, value);
                // For a null value the state description metadata is left as it is.
                if (value == null) {
                    return;
                }
                // State descriptions are converted back to their persistent form and stored in
                // metadata next to the value.
                SetTpgDesc(x, value.StateDescriptions == null ? null : value.StateDescriptions.Select(d => TimeProgramDefinitionHelpers.Convert<T>(d)).ToArray());
            }, type.GetRef());
        }

        /// <summary>
        /// Same as CreateValueProperty, but the source is an ST definition string. The string is
        /// compared by value, so an equal string that is a different instance still reuses the
        /// cache; the state description array is still compared by reference.
        /// </summary>
        protected PropertyDefinitionBase<TimeProgramDefinition<T>> CreateStValueProperty<Ttarget>(string propname, Compiler.STLib.Type type, bool exceptions, Func<Ttarget, string> getter, Action < Ttarget, string> setter) where Ttarget:class {
            return new TemporaryPropertyDefinition<TimeProgramDefinition<T>, Ttarget>(propname, (Ttarget x) => {
                var cached = StTpgCacheProperty.Get(x);
                string v = getter(x);
                var stateDescriptions = GetTpgDesc(x, fillDefault: true);
                TimeProgramDefinition<T> result = cached?.Item1;
                if (cached == null || cached.Item2 != v || cached.Item3 != stateDescriptions) {
                    if (v == null) {
                        result = TimeProgramDefinition<T>.Create(default(T), isBase: !exceptions, maxSchedulesCount: GetMaxSchedulesCount(type), maxExceptionsCount: GetMaxExceptionsCount(type), stateDescriptions);
                    } else {
                        result = TimeProgramDefinitionHelpers.Convert<T>(!exceptions, v, maxSchedules: GetMaxSchedulesCount(type), maxExceptions: GetMaxExceptionsCount(type), states: stateDescriptions);
                    }
                    StTpgCacheProperty.Set(x, Tuple.Create<TimeProgramDefinition<T>, string, PersistentStateDescription[]>(result, v, stateDescriptions));
                }
                return result;
            }, (Ttarget x, TimeProgramDefinition<T> value) => {
                StTpgCacheProperty.Set(x, PropertyDefinitionBase.UnsetValue);
                if (value == null) {
                    setter(x, null);
                    return;
                }
                // The definition is written back as a definition string, with string.Empty passed
                // as the second argument.
                setter(x, TimeProgramDefinitionHelpers.GetDefinitionString<T>(value, string.Empty));
                SetTpgDesc(x, value.StateDescriptions == null ? null : value.StateDescriptions.Select(d => TimeProgramDefinitionHelpers.Convert<T>(d)).ToArray());
            }, type.GetRef());
        }

        /// <summary>
        /// Takes the first non-null TpgStateDescriptions from the target's related metadata
        /// entries. Only when none is found and fillDefault is true does it build an array from
        /// GetDefaultStates; otherwise it can return null.
        /// </summary>
        private PersistentStateDescription[] GetTpgDesc(object target, bool fillDefault = false) {
            var persist = LibraryModel.MetadataProperties.MetadataRelated.Get(target)
                .Where(rm => rm != null)
                .Select(rm => rm.Get(MetadataPropertiesTpg.TpgStateDescriptions))
                .Where(rm => rm != null)
                .FirstOrDefault();
            if (persist==null && fillDefault) {
                List<PersistentStateDescription> states = new List<PersistentStateDescription>();
                foreach (var item in GetDefaultStates()) {
                    states.Add(TimeProgramDefinitionHelpers.ConvertGeneric(item));
                }
                persist = states.ToArray();
            }
            return persist;
        }

        /// <summary>
        /// Writes only when the target has writable metadata; passing null stores null, which
        /// GetTpgDesc then treats as absent.
        /// </summary>
        protected static void SetTpgDesc(object target, PersistentStateDescription[] newValue) {
            target.Get(LibraryModel.MetadataProperties.MetadataWritable)?.Set(MetadataPropertiesTpg.TpgStateDescriptions, newValue);
        }

        /// <summary>
        /// Returns null when there is no existing Value to pack into; otherwise value must be a
        /// TimeProgramDefinition&lt;T&gt;, or the cast throws.
        /// </summary>
        protected static Value SafePackValue(object value, Value existingValue) {
            if (existingValue == null) return null;
            else return TimeProgramDefinitionHelpers.Convert<T>((TimeProgramDefinition<T>)value, existingValue);
        }

        #region TpgFields Stuff
        /// <summary>
        /// Searches the block's own variables first, then walks up the SuperBlock chain, so a field
        /// declared in a derived block wins over a field with the same name in its base.
        /// </summary>
        private static Variable TryToFindFunctionBlockField(FunctionBlockType functionBlock,IIdentifier fieldName) {
            var local = functionBlock.Variables.Where(x=>x.NameIdentifier.Equals(fieldName)).FirstOrDefault();
            if (local != null || functionBlock.SuperBlock==null) return local;
            return TryToFindFunctionBlockField(functionBlock.SuperBlock, fieldName);
        }

        /// <summary>
        /// Structures are searched only in their own fields, with no inheritance chain.
        /// </summary>
        private static Variable TryToFindStructField(StructureType structure, IIdentifier fieldName) {
            var local = structure.Fields.Where(x => x.NameIdentifier.Equals(fieldName)).FirstOrDefault();
            return local;
        }

        /// <summary>
        /// Returns the overall element count of the TpgValue array field. It returns 0 when that
        /// field is missing or is not an array, and for any type that is neither a function block
        /// nor a structure.
        /// </summary>
        private static int GetMaxSchedulesCount(Compiler.STLib.Type type) {
            if (type is FunctionBlockType) {
                var localField = TryToFindFunctionBlockField(type as FunctionBlockType, CasePreservingIdentifier.Create("TpgValue"));
                if (localField == null) return 0;
                if (!(localField.Type is ArrayType)) return 0;
                return (localField.Type as ArrayType).OverallElementCount;
            } else if (type is StructureType) {
                var localField = TryToFindStructField(type as StructureType, CasePreservingIdentifier.Create("TpgValue"));
                if (localField == null) return 0;
                if (!(localField.Type is ArrayType)) return 0;
                return (localField.Type as ArrayType).OverallElementCount;
            } else return 0;
        }

        /// <summary>
        /// Same rule as GetMaxSchedulesCount, applied to the field named Exceptions.
        /// </summary>
        private static int GetMaxExceptionsCount(Compiler.STLib.Type type) {
            if (type is FunctionBlockType) {
                var localField = TryToFindFunctionBlockField(type as FunctionBlockType, CasePreservingIdentifier.Create("Exceptions"));
                if (localField == null) return 0;
                if (!(localField.Type is ArrayType)) return 0;
                return (localField.Type as ArrayType).OverallElementCount;
            } else if (type is StructureType) {
                var localField = TryToFindStructField(type as StructureType, CasePreservingIdentifier.Create("Exceptions"));
                if (localField == null) return 0;
                if (!(localField.Type is ArrayType)) return 0;
                return (localField.Type as ArrayType).OverallElementCount;
            } else return 0;
        } 
        #endregion


        /// <summary>
        /// Wraps the property in an editable view, adds a reset wrapper unless the debug metadata
        /// hides it, and plugs in a TpgEditor as the custom editor.
        /// </summary>
        protected static SimplePropertyView<TimeProgramDefinition<T>> CreatePropertyViewForStRules(PropertyDefinitionBase property, T selectedValue, StateDescription<T>[] defaultValues) {
            SimplePropertyView<TimeProgramDefinition<T>> baseview = new EditablePropertyViewWrapper<TimeProgramDefinition<T>>(new SimplePropertyView<TimeProgramDefinition<T>>(null, property));
            TpgEditor<T> editor = null;
            if (MetadataPropertiesDebug.HidePropertyViewResetWrapper.Get(property) == false) {
                // Reset clears state descriptions on every unwrapped target. The editor is reset
                // only if the custom editor callback has already created one, because the captured
                // editor variable stays null until then.
                baseview = new ResetPropertyViewWrapper<TimeProgramDefinition<T>>(baseview, (target) => {
                    SimplePropertyGrid.UnwrapTarget(target).ToList().ForEach(t=>SetTpgDesc(t, null));
                    editor?.Reset();
                });
            }

            return new CustomEditorPropertyViewWrapper<TimeProgramDefinition<T>>(
                baseview, (propertyView, target, rules) => {
                    // The editor gets all unwrapped targets, so it can edit several selected
                    // objects at once.
                    editor = TpgEditor<T>.Create(
                                propertyView,
                                SimplePropertyGrid.UnwrapTarget(target).ToArray(),
                                (x)=>rules.Getter(x),
                                selectedValue,
                                defaultValues
                    );
                    return editor;
                }, false);
        }

        #region static properties
        /// <summary>
        /// Per-target cache for CreateValueProperty, not serialized; since it is static in a
        /// generic class, each T has its own cache property.
        /// </summary>
        private static SimplePropertyDefinition <Tuple<TimeProgramDefinition<T>, Value, PersistentStateDescription[]>> TpgCacheProperty
            = new SimplePropertyDefinition<Tuple<TimeProgramDefinition<T>, Value, PersistentStateDescription[]>>(
                "PropertyGridRulesTpgEditor.TimeProgramDefinition", null, null, false, false, PropertyFlags.NoSerialization
                );

        /// <summary>
        /// Matching cache for CreateStValueProperty, keyed by the source string instead of a Value.
        /// </summary>
        private static SimplePropertyDefinition<Tuple<TimeProgramDefinition<T>, string, PersistentStateDescription[]>> StTpgCacheProperty
            = new SimplePropertyDefinition<Tuple<TimeProgramDefinition<T>, string, PersistentStateDescription[]>>(
                "PropertyGridRulesTpgEditor.St.TimeProgramDefinition", null, null, false, false, PropertyFlags.NoSerialization
                );
        #endregion

        /// <summary>
        /// Exposes the generic state type T to callers that only hold the non-generic descriptor
        /// interfaces.
        /// </summary>
        public System.Type ValueType { get { return typeof(T); } }
    }
}
