/*
 * Builds property-grid entries that edit a time program stored on a target object, either as a
 * structured Value or as an ST string. Each property's getter turns the stored state and the
 * target's state descriptions into a TimeProgramDefinition<T> and caches the result on the target
 * in a static cache property, keyed by the state and descriptions it was built from. Setters clear
 * that cache, write the value back, then store the new state descriptions in the target's writable
 * metadata. Schedule and exception limits come from the "TpgValue" and "Exceptions" array fields
 * of the variable's structure or function block type.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;

using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.ImageParser;

using Type = RALROVO.SharkPLC.Compiler.STLib.Type;

namespace RALROVO.SharkPLC.IDE.Definitions.View.STTypePropertyGridRules
{
    public class TpgTypeDescriptorBase<T> : ITpgTypeDescriptor
    {
        /// <summary>
        /// Type entries this descriptor accepts; null or empty means Match never succeeds.
        /// </summary>
        protected TpgTypeItem[] m_KnownTypes;

        private InitialValueResolver m_InitialValueResolver = new InitialValueResolver();

        /// <summary>
        /// Конструктор базового TPG дескриптора.
        /// </summary>
        public TpgTypeDescriptorBase(TpgTypeItem[] knownTypes)
        {
            this.m_KnownTypes = knownTypes;
        }

        /// <summary>
        /// Returns the first entry in array order that matches, so earlier entries take priority
        /// over later ones.
        /// </summary>
        protected TpgTypeItem FindTpgItemForIdentifier(IIdentifier identifier)
        {
            if (m_KnownTypes == null || m_KnownTypes.Length == 0)
                return null;

            var ident = identifier.Value.ToLowerInvariant();

            for (var i = 0; i < m_KnownTypes.Length; i++)
            {
                // Partial entries match by case-insensitive prefix: a partial entry named "Tpg"
                // accepts "TPGWEEK" because both sides are lowercased before StartsWith. Other
                // entries use the identifier's own Equals.
                if (m_KnownTypes[i].PartialTypeName)
                {
                    if (ident.StartsWith(m_KnownTypes[i].TypeName.Value.ToLowerInvariant()))
                        return m_KnownTypes[i];
                }
                else if (m_KnownTypes[i].TypeName.Equals(identifier))
                    return m_KnownTypes[i];
            }

            return null;
        }

        public bool Match(Type basetype)
        {
            return this.FindTpgItemForIdentifier(basetype.FullNameIdentifier) != null;
        }

        /// <summary>
        /// The getter rebuilds the definition only when the cache is empty or the cached Value or
        /// descriptions differ (by !=) from the current ones; otherwise it returns the cached
        /// instance.
        /// </summary>
        protected PropertyDefinitionBase<TimeProgramDefinition<T>> CreateValueProperty(
            string propname, Type type, bool exceptions, Func<Object, Value> getter, Action<Object, Object> setter)
        {
            return new TemporaryPropertyDefinition<TimeProgramDefinition<T>, Object>(propname,
                (x) =>
                {
                    // Cache tuple: Item1 is the built definition, Item2 the Value it came from,
                    // Item3 the descriptions used.
                    var value = TpgCacheProperty.Get(x);

                    var state = getter(x);
                    var tpgdesc = this.GetTpgDesc(x, true);

                    var tpg = (value != null) ? value.Item1 : null;

                    if (value == null || ((value.Item2 != state) || value.Item3 != tpgdesc))
                    {
                        // With no stored Value, an empty program is created; its limits come from
                        // the array sizes found in the variable's type, so they are 0 when those
                        // fields are absent.
                        if (state == null)
                        {
                            tpg = TimeProgramDefinition<T>.Create(
                                default(T), !exceptions, GetMaxSchedulesCount(type), GetMaxExceptionsCount(type), tpgdesc);
                        }
                        else
                            tpg = state.Convert<T>(tpgdesc);

                        // The inputs are stored with the result so the next get can tell whether
                        // they changed.
                        TpgCacheProperty.Set(x, Tuple.Create(tpg, state, tpgdesc));
                    }

                    return tpg;
                },
                (x, value) =>
                {
                    // Clearing the cache first makes the next get rebuild from what the setter
                    // wrote rather than return the old definition.
                    TpgCacheProperty.Set(x, PropertyDefinitionBase.UnsetValue);

                    // The outer setter receives the value before the null check, so a null
                    // assignment is passed on, but the metadata descriptions are left unchanged.
                    setter(x, value);
                    if (value == null)
                    {
                        return;
                    }
                    // Descriptions are converted back and written to metadata, so the next get
                    // sees them as the current descriptions.
                    SetTpgDesc(x, value.StateDescriptions == null ? null :
                        value.StateDescriptions.Select(d => d.Convert<T>()).ToArray());
                }, type.GetRef());
        }

        /// <summary>
        /// Same caching scheme as CreateValueProperty, but the stored state is an ST string read
        /// and written through typed accessors, and it uses its own cache property.
        /// </summary>
        protected PropertyDefinitionBase<TimeProgramDefinition<T>> CreateStValueProperty<Ttarget>(
            string propname, Type type, bool exceptions, Func<Ttarget, string> getter, Action<Ttarget, string> setter) where Ttarget : class
        {
            return new TemporaryPropertyDefinition<TimeProgramDefinition<T>, Ttarget>(propname,
                x =>
                {
                    var value = StTpgCacheProperty.Get(x);

                    var state = getter(x);
                    var tpgdesc = this.GetTpgDesc(x, true);

                    var tpg = (value != null) ? value.Item1 : null;

                    // For strings, != compares contents, so an equal string rebuilt elsewhere
                    // still hits the cache.
                    if (value == null || ((value.Item2 != state) || value.Item3 != tpgdesc))
                    {
                        if (state == null)
                        {
                            tpg = TimeProgramDefinition<T>.Create(
                                default(T), !exceptions, GetMaxSchedulesCount(type), GetMaxExceptionsCount(type), tpgdesc);
                        }
                        else
                            tpg = TimeProgramDefinitionHelpers.Convert<T>(!exceptions, state,
                                GetMaxSchedulesCount(type), GetMaxExceptionsCount(type), tpgdesc);

                        StTpgCacheProperty.Set(x, Tuple.Create(tpg, state, tpgdesc));
                    }

                    return tpg;
                },
                (x, value) =>
                {
                    StTpgCacheProperty.Set(x, PropertyDefinitionBase.UnsetValue);

                    // Here null is checked first: the outer setter gets null and no metadata is
                    // written.
                    if (value == null)
                    {
                        setter(x, null);
                        return;
                    }

                    // Serialises the definition back to a string before the descriptions are
                    // saved.
                    setter(x, value.Convert<T>(String.Empty));
                    SetTpgDesc(x, value.StateDescriptions == null ? null :
                        value.StateDescriptions.Select(d => d.Convert<T>()).ToArray());
                }, type.GetRef());
        }

        /// <summary>
        /// Получает описания состояний ТПГ из метаданных.
        /// </summary>
        private PersistentStateDescription[] GetTpgDesc(Object target, bool fillDefault = false)
        {
            // Takes descriptions from the first related metadata object that has them; a null
            // result means none is set.
            var temp = LibraryModel.MetadataProperties.MetadataRelated.Get(target)
                .Where(rm => (rm != null))
                .Select(rm => rm.Get(MetadataPropertiesTpg.TpgStateDescriptions))
                .Where(rm => (rm != null))
                .FirstOrDefault();

            // Defaults are built only on request, so callers passing false can still tell "unset"
            // from "defaulted".
            if ((temp == null) && fillDefault)
            {
                var states = new List<PersistentStateDescription>();
                // Calls the virtual GetDefaultStates, which throws in this base class unless a
                // derived descriptor overrides it.
                IEnumerable<IScheduleStateDescription> t_states = this.GetDefaultStates();
                foreach (var st in t_states)
                    states.Add(st.ConvertGeneric());
                temp = states.ToArray();
            }

            return temp;
        }

        /// <summary>
        /// Устанавливает описания состояний ТПГ в метаданные.
        /// </summary>
        protected static void SetTpgDesc(Object target, PersistentStateDescription[] newValue)
        {
            // Targets without writable metadata are skipped silently, so the descriptions are
            // simply not saved.
            var md = target.Get(LibraryModel.MetadataProperties.MetadataWritable);

            if (md != null)
                md.Set(MetadataPropertiesTpg.TpgStateDescriptions, newValue);
        }

        /// <summary>
        /// Пробует запаковать ТПГ в значение формата ITISF. При неудаче, кидает исключение.
        /// </summary>
        protected static Value SafePackValue(Object value, Value existingValue)
        {
            // With no existing Value there is nothing to pack into, and null is returned without
            // touching the value.
            if (existingValue == null)
                return null;

            // The cast throws InvalidCastException if value is not a TimeProgramDefinition<T>.
            return ((TimeProgramDefinition<T>)value).Convert(existingValue);
        }

        //----------------------------------------------------------------------------
        //------------------------- Методы проверки полей ----------------------------
        //----------------------------------------------------------------------------
        // Ищет переменную с указанным именем в дереве базовых блоков функции.
        private static Variable TryToFindFunctionBlockField(FunctionBlockType functionBlock, IIdentifier fieldName)
        {
            // Searches this block's own variables first; a match here hides a variable of the same
            // name in a super block.
            var function = functionBlock.Variables
                .Where(x => x.NameIdentifier.Equals(fieldName)).FirstOrDefault();

            if ((function != null) || (functionBlock.SuperBlock == null))
                return function;

            // Recursion walks up the SuperBlock chain until a match is found or the chain ends.
            return TpgTypeDescriptorBase<T>.TryToFindFunctionBlockField(functionBlock.SuperBlock, fieldName);
        }

        // Ищет поле с указанным именем в структуре.
        private static Variable TryToFindStructField(StructureType structure, IIdentifier fieldName)
        {
            // Returns null when no field has that name.
            var function = structure.Fields.Where(x => x.NameIdentifier.Equals(fieldName)).FirstOrDefault();
            // Структура не имеет базовых блоков.

            return function;
        }

        /// <summary>
        /// Получает максимальное количество записей в ТПГ для соответствующего объекта.
        /// </summary>
        /// <param name="type">Тип переменной, содержащей ТПГ.</param>
        /// <returns>Максимальное количество записей в ТПГ.</returns>
        private static Int32 GetMaxSchedulesCount(Type type)
        {
            // Only function block and structure types are inspected; any other type yields 0.
            if (type is FunctionBlockType)
            {
                // The schedule capacity is the size of the "TpgValue" array field, found through
                // inherited blocks too.
                var tpgValue = TryToFindFunctionBlockField(type as FunctionBlockType, CasePreservingIdentifier.Create("TpgValue"));
                // Если нет поля указанного имени, возвращаем 0.
                if ((tpgValue == null) || !(tpgValue.Type is ArrayType))
                    return 0;
                // A field that exists but is not an array also gives 0, like a missing one.
                return (tpgValue.Type as ArrayType).OverallElementCount;
            }
            else if (type is StructureType)
            {
                var tpgValue = TryToFindStructField(type as StructureType, CasePreservingIdentifier.Create("TpgValue"));
                // Если нет поля указанного имени, возвращаем 0.
                if ((tpgValue == null) || !(tpgValue.Type is ArrayType))
                    return 0;
                // Structures use the same rule without a super-block search.
                return (tpgValue.Type as ArrayType).OverallElementCount;
            }
            return 0;
        }

        /// <summary>
        /// Получает максимальное количество исключительных дней в ТПГ для соответствующего объекта.
        /// </summary>
        /// <param name="type">Тип переменной, содержащей ТПГ.</param>
        /// <returns>Максимальное количество исключительных дней в ТПГ.</returns>
        private static Int32 GetMaxExceptionsCount(Type type)
        {
            if (type is FunctionBlockType)
            {
                // Exception-day capacity comes from the "Exceptions" array field in the same way
                // as the schedule limit.
                var tpgExceptions = TryToFindFunctionBlockField(type as FunctionBlockType, CasePreservingIdentifier.Create("Exceptions"));
                // Если нет поля указанного имени, возвращаем 0.
                if ((tpgExceptions == null) || !(tpgExceptions.Type is ArrayType))
                    return 0;
                // For example, an "Exceptions" field of array type reports its OverallElementCount
                // here; a scalar field reports 0.
                return (tpgExceptions.Type as ArrayType).OverallElementCount;
            }
            else if (type is StructureType)
            {
                var tpgExceptions = TryToFindStructField(type as StructureType, CasePreservingIdentifier.Create("Exceptions"));
                // Если нет поля указанного имени, возвращаем 0.
                if ((tpgExceptions == null) || !(tpgExceptions.Type is ArrayType))
                    return 0;
                // Non-array or missing fields in a structure also give 0.
                return (tpgExceptions.Type as ArrayType).OverallElementCount;
            }
            return 0;
        }

        /// <summary>
        /// Default state descriptions; the base version throws NotSupportedException, which reaches
        /// both property getters whenever metadata has no descriptions.
        /// </summary>
        public virtual IEnumerable<IScheduleStateDescription> GetDefaultStates()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Reports the schedule's state type T.
        /// </summary>
        public System.Type ValueType => typeof(T);

        /// <summary>
        /// Static, so one cache key is shared by all descriptors with the same T; the per-target
        /// tuple lives on each edited object.
        /// </summary>
        private static SimplePropertyDefinition<Tuple<TimeProgramDefinition<T>, Value, PersistentStateDescription[]>> TpgCacheProperty
            = new SimplePropertyDefinition<Tuple<TimeProgramDefinition<T>, Value, PersistentStateDescription[]>>(
                "PropertyGridRulesTpgEditor.TimeProgramDefinition", null, null, false, false, PropertyFlags.ReadOnly);

        /// <summary>
        /// A separate key from the Value cache, so a target edited through both property kinds
        /// keeps separate cached entries.
        /// </summary>
        private static SimplePropertyDefinition<Tuple<TimeProgramDefinition<T>, String, PersistentStateDescription[]>> StTpgCacheProperty
            = new SimplePropertyDefinition<Tuple<TimeProgramDefinition<T>, String, PersistentStateDescription[]>>(
                "PropertyGridRulesTpgEditor.St.TimeProgramDefinition", null, null, false, false, PropertyFlags.ReadOnly);
    }
}
