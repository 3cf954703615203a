/*
 * Serves as the process-wide registry of HMI gadget extensions: a single instance pulls gadget
 * definitions, type-switch metadata, property default-value generators, template exporters and
 * their parts, and category metadata out of the composition container. The imported arrays are
 * filled once by the private constructor, and each lookup table built from them is created on
 * first use under its own static lock. The context menu uses the switch tables to find which
 * gadget definitions an existing gadget may be turned into. Property code asks for default values,
 * which are found by trying generators in priority order, first by type id and then along the
 * gadget's class hierarchy. Exporter lookups, link extraction from gadgets and the select-variable
 * dialog filter also build on these tables.
 */
using Microsoft.Practices.Composite.Events;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Shapes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Core;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog;
using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers;
using RALROVO.SharkPLC.IDE.Definitions.Terminal.Base;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Hmi;

namespace RALROVO.SharkPLC.IDE.Definitions.Hmi.Base
{
    /// <summary>
    /// Holds the imported parts and the caches derived from them; only the static Current instance
    /// exists, because the constructor is private.
    /// </summary>
    public class HmiGadgetManager
    {
        /// <summary>
        /// Passed as the key to ValidationManager.BuildMultiValidation in
        /// CreateVariableDialogFilter, so validators registered under this key decide which items
        /// the variable dialog offers.
        /// </summary>
        public const string LinkDialogTargetKey = "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter";

        // Keep References
        [ImportMany]
        private Lazy<IHmiGadgetDefinition>[] m_ImportedGadgetDefinitions;

        /// <summary>
        /// The same definitions, together with metadata that names for each index a target type id
        /// or gadget type and a TwoWay flag; only the switch-table builders read this array.
        /// </summary>
        [ImportMany]
        private Lazy<IHmiGadgetDefinition, IHmiGadgetTypeSwitchMetadata>[] m_ImportedGadgetDefinitions_WithMetadata;

        // AllowedTypeSwitches_TypeId
        // Lookup-Table of Type-Ids to allowed switch target Ids, is lazy-initalized on first access
        private Dictionary<string, HashSet<string>> m_AllowedTypeSwitches_TypeId = null;

        // AllowedTypeSwitches_Type
        // Lookup-Table of Type-Ids to allowed switch target Types, is lazy-initalized on first access
        private Dictionary<Type, HashSet<Type>> m_AllowedTypeSwitches_Type = null;

        /// <summary>
        /// Generators whose metadata holds parallel ItemTypes, TypeIds and Priority arrays; at each
        /// index either an item type or, when that is null, a type id is used.
        /// </summary>
        [ImportMany]
        private Lazy<IHmiGadgetPropertyDefaultValueGenerator, IHmiPropertyDefaultValueGeneratorExportMetadata>[] m_ImportedDefaultValueGenerators;

        /// <summary>
        /// Set last in InitDefaultValueGeneratorDictionaries, so both generator tables are complete
        /// before this reads true.
        /// </summary>
        private bool m_HasDefaultValueGeneratorDictionariesInit = false;

        /// <summary>
        /// Property, then priority, then a list of (gadget type, generator) pairs; filled from
        /// entries whose ItemTypes slot is not null.
        /// </summary>
        private Dictionary<PropertyDefinitionBase, Dictionary<int, List<Tuple<Type, IHmiGadgetPropertyDefaultValueGenerator>>>> m_TypeDefaultValueGenerators = null;

        /// <summary>
        /// Property, then priority, then a list of (type id, generator) pairs; filled from entries
        /// whose ItemTypes slot is null.
        /// </summary>
        private Dictionary<PropertyDefinitionBase, Dictionary<int, List<Tuple<string, IHmiGadgetPropertyDefaultValueGenerator>>>> m_TypeIdDefaultValueGenerators = null;
        
        [ImportMany]
        private Lazy<IHmiTemplateExporter, IExporterMetadata>[] m_ImportedExporters;

        [ImportMany]
        private Lazy<IHmiTemplateExportPart, IExportPartMetadata>[] m_ImportedExporterParts;

        /// <summary>
        /// Maps each export key to its exporter; null until InitExporters runs from Exporters or
        /// GetExporterForKey.
        /// </summary>
        private Dictionary<string, IHmiTemplateExporter> m_ExporterDictionary = null;

        [ImportMany]
        private Lazy<HmiGadgetCategoryMetadata>[] m_ImportedCategoryMetadata;

        /// <summary>
        /// Maps a category path to its metadata; null until the first GetMetadataForCategory call.
        /// </summary>
        private Dictionary<string, HmiGadgetCategoryMetadata> m_CategoryMetadata = null;


        // Singleton instance
        private static readonly Lazy<HmiGadgetManager> m_Current = new Lazy<HmiGadgetManager>(
            () => new HmiGadgetManager()
        );

        /// <summary>
        /// GadgetDefinitionLoadLocker guards composition and the generator tables; the other three
        /// lockers each guard one lazily built table, so building one table never waits on another.
        /// </summary>
        private static readonly object GadgetDefinitionLoadLocker = new object();
        private static readonly object SwitchTypeLoadLocker = new object();
        private static readonly object TemplateExporterLoadLocker = new object();
        private static readonly object GadgetCategoryMetadataLoadLocker = new object();

        /// <summary>
        /// ist die Instanz dieser Klasse. (Singleton)
        /// </summary>
        public static HmiGadgetManager Current => m_Current.Value;

        /// <summary>
        /// Built once on first access, with thread-safe initialisation: the subset of all known
        /// property definitions whose value type is HmiLinkBase.
        /// </summary>
        private Lazy<List<PropertyDefinitionBase<HmiLinkBase>>> m_HmiLinkProperties = 
            new Lazy<List<PropertyDefinitionBase<HmiLinkBase>>>(
                () => DefinitionManager.Current.Properties.AsParallel().OfType<PropertyDefinitionBase<HmiLinkBase>>().ToList(),
                true
            );

        /// <summary>
        /// Konstruktor für den Singleton
        /// </summary>
        private HmiGadgetManager()
        {
            // Composition fills every [ImportMany] field of this instance; holding both the
            // class's definition lock and the shared CompositionLock keeps other composition from
            // running while this happens.
            lock (GadgetDefinitionLoadLocker)
            {
                lock (CompositionLock.Locker)
                {
                    GlobalContext.Container.ComposeParts(this);
                }
            }
        }

        /// <summary>
        /// Resolves each lazy import under the lock and returns a new list on every call, so
        /// callers may change the list without touching the imports.
        /// </summary>
        public List<IHmiGadgetDefinition> HmiGadgetDefinitions
        {
            get
            {
                lock(GadgetDefinitionLoadLocker)
                {
                    return (from lazy in m_ImportedGadgetDefinitions select lazy.Value).ToList();
                }
            }
        }

        public IEnumerable<IHmiTemplateExporter> Exporters
        {
            get
            {
                lock (TemplateExporterLoadLocker) 
                { 
                    // The dictionary is checked and built inside the lock, so only one thread runs
                    // InitExporters.
                    if (m_ExporterDictionary == null)
                    {
                        InitExporters();
                    }
                }

                // Values holds one entry per export key, so an exporter registered under two keys
                // appears twice in the result.
                return m_ExporterDictionary.Values.ToList();
            }
        }

        /// <summary>
        /// Fills both generator tables from the imports once; later calls return at once because of
        /// the flag check made under the lock.
        /// </summary>
        private void InitDefaultValueGeneratorDictionaries()
        {
            lock (GadgetDefinitionLoadLocker)
            {
                if (m_HasDefaultValueGeneratorDictionariesInit)
                {
                    return;
                }

                m_TypeDefaultValueGenerators = new Dictionary<PropertyDefinitionBase, Dictionary<int, List<Tuple<Type, IHmiGadgetPropertyDefaultValueGenerator>>>>();
                m_TypeIdDefaultValueGenerators = new Dictionary<PropertyDefinitionBase, Dictionary<int, List<Tuple<string, IHmiGadgetPropertyDefaultValueGenerator>>>>();
                
                foreach (var lazy in m_ImportedDefaultValueGenerators)
                {
                    var generator = lazy.Value;
                    // GetCreate gives the priority table for the generator's property, creating it
                    // when missing, so both tables get an entry for every property that has a
                    // generator.
                    var forTypeDictionary = m_TypeDefaultValueGenerators.GetCreate(generator.Property, () => new Dictionary<int, List<Tuple<Type, IHmiGadgetPropertyDefaultValueGenerator>>>());
                    var forTypeIdDictionary = m_TypeIdDefaultValueGenerators.GetCreate(generator.Property, () => new Dictionary<int, List<Tuple<string, IHmiGadgetPropertyDefaultValueGenerator>>>());
                    // The three metadata arrays are read as parallel columns; index i pairs an
                    // item type or type id with Priority[i].
                    for (int i = 0; i < lazy.Metadata.ItemTypes.Length; i++)
                    {
                        if (lazy.Metadata.ItemTypes[i] != null)
                        {
                            var tup = new Tuple<Type, IHmiGadgetPropertyDefaultValueGenerator>(lazy.Metadata.ItemTypes[i], generator);
                            forTypeDictionary.GetCreate(lazy.Metadata.Priority[i], () => new List<Tuple<Type, IHmiGadgetPropertyDefaultValueGenerator>>()).Add(tup);
                        }
                        else
                        {
                            // A null ItemTypes slot means this index targets a type id instead of
                            // a CLR type.
                            var tup = new Tuple<string, IHmiGadgetPropertyDefaultValueGenerator>(lazy.Metadata.TypeIds[i], generator);
                            forTypeIdDictionary.GetCreate(lazy.Metadata.Priority[i], () => new List<Tuple<string, IHmiGadgetPropertyDefaultValueGenerator>>()).Add(tup);
                        }
                    }
                }

                m_HasDefaultValueGeneratorDictionariesInit = true;
            }
        }

        /// <summary>
        /// Initialisiert eine Dictionary, welches das verwendet Ziel-Format und den entsprechenden
        /// </summary>
        private void InitExporters()
        {
            // Exporters are registered first so that parts can attach to them afterwards; when two
            // exporters share a key, the later one in import order replaces the earlier.
            m_ExporterDictionary = new Dictionary<string, IHmiTemplateExporter>();
            foreach (var exporter in m_ImportedExporters)
            {
                foreach(var key in exporter.Metadata.ExportKeys)
                {
                    m_ExporterDictionary[key] = exporter.Value;
                }
            }

            foreach(var exportPart in m_ImportedExporterParts)
            {
                // ExportKey and PartKey are parallel arrays: part slot i goes to exporter
                // ExportKey[i] under name PartKey[i].
                for(int i = 0; i < exportPart.Metadata.ExportKey.Length; i++)
                {
                    var ExportKey = exportPart.Metadata.ExportKey[i];
                    // A part whose key has no exporter is skipped without error.
                    if (m_ExporterDictionary.ContainsKey(ExportKey))
                    {
                        m_ExporterDictionary[ExportKey].AddPart(exportPart.Value, exportPart.Metadata.PartKey[i]);
                    }
                }
            }
        }
        #region Context Menu

        /// <summary>
        /// Returns the type ids the given definition may be switched to; definitions without a type
        /// id get an empty sequence.
        /// </summary>
        public IEnumerable<string> GetAllowedTypeIdsToSwitch(IHmiGadgetDefinition current)
        {
            if (current is ITypedById)
            {
                // Double-checked: the table is only assigned once fully built, so a reader outside
                // the lock sees either null or the finished dictionary.
                if (m_AllowedTypeSwitches_TypeId == null)
                {
                    lock (SwitchTypeLoadLocker)
                    {
                        if (m_AllowedTypeSwitches_TypeId == null)
                        {
                            var dictionary = new Dictionary<string, HashSet<string>>();

                            foreach (var lazy in m_ImportedGadgetDefinitions_WithMetadata)
                            {
                                if (lazy.Value is ITypedById definition)
                                {
                                    // Every id-typed definition gets an entry, even if empty, so
                                    // it is found by TryGetValue and yields an empty set rather
                                    // than missing.
                                    var hashSet = dictionary.GetCreate(definition.TypeId, () => new HashSet<string>());
                                    for (int i = 0; i < lazy.Metadata.TypeIds.Length; i++)
                                    {
                                        var metadataTypeId = lazy.Metadata.TypeIds[i];
                                        if (metadataTypeId != null)
                                        {
                                            hashSet.Add(metadataTypeId);

                                            // TwoWay adds the reverse edge: if A lists B with
                                            // TwoWay set, the result is A→{B} and B→{A}; without
                                            // it, only A→{B}.
                                            if (lazy.Metadata.TwoWay[i])
                                            {
                                                dictionary.GetCreate(metadataTypeId, () => new HashSet<string>()).Add(definition.TypeId);
                                            }
                                        }
                                    }
                                }
                            }

                            m_AllowedTypeSwitches_TypeId = dictionary;
                        }
                    }
                }

                // When the definition's id has no entry in the table, control falls through to the
                // empty result.
                if (m_AllowedTypeSwitches_TypeId.TryGetValue(((ITypedById)current).TypeId, out var result))
                {
                    return result.AsEnumerable();
                }
            }

            return Enumerable.Empty<string>();
        }

        /// <summary>
        /// Same scheme as GetAllowedTypeIdsToSwitch, but keyed by each definition's Type and
        /// covering all definitions, not only id-typed ones.
        /// </summary>
        public IEnumerable<Type> GetAllowedTypesToSwitch(IHmiGadgetDefinition current)
        {
            if (m_AllowedTypeSwitches_Type == null)
            {
                lock (SwitchTypeLoadLocker)
                {
                    if (m_AllowedTypeSwitches_Type == null)
                    {
                        var dictionary = new Dictionary<Type, HashSet<Type>>();

                        foreach (var lazy in m_ImportedGadgetDefinitions_WithMetadata)
                        {
                            var hashSet = dictionary.GetCreate(lazy.Value.Type, () => new HashSet<Type>());
                            for (int i = 0; i < lazy.Metadata.TypeIds.Length; i++)
                            {
                                var metadataGadgetType = lazy.Metadata.GadgetTypes[i];
                                if (metadataGadgetType != null)
                                {
                                    hashSet.Add(metadataGadgetType);

                                    if (lazy.Metadata.TwoWay[i])
                                    {
                                        dictionary.GetCreate(metadataGadgetType, () => new HashSet<Type>()).Add(lazy.Value.Type);
                                    }
                                }
                            }
                        }

                        m_AllowedTypeSwitches_Type = dictionary;
                    }
                }
            }

            if (m_AllowedTypeSwitches_Type.TryGetValue(current.Type, out var result))
            {
                return result.AsEnumerable();
            }

            return Enumerable.Empty<Type>();
        }

        /// <summary>
        /// Combines both switch tables into the list of definitions offered for switching.
        /// </summary>
        public IEnumerable<IHmiGadgetDefinition> GetAllowedDefinitionsToSwitch(IHmiGadgetDefinition current)
        {
            var allowedTypeIds = GetAllowedTypeIdsToSwitch(current).ToHashSet();
            var allowedTypes = GetAllowedTypesToSwitch(current).ToHashSet();
            // The current definition is added to its own allowed set, so it is always part of the
            // result; an id-typed one is matched by id, any other by Type.
            if (current is ITypedById)
            {
                allowedTypeIds.Add(((ITypedById)current).TypeId);
            }
            else
            {
                allowedTypes.Add(current.Type);
            }

            // Each candidate is tested by the same rule: by type id if it has one, otherwise by
            // Type.
            return HmiGadgetDefinitions.Where(gadget =>
                gadget is ITypedById byId
                    ? allowedTypeIds.Contains(byId.TypeId)
                    : allowedTypes.Contains(gadget.Type)
            ).ToList();
        }

        #endregion

        #region Property Default Values

        /// <summary>
        /// Lists each property that has at least one generator, by type or by type id, once.
        /// </summary>
        public IEnumerable<PropertyDefinitionBase> GetPropertiesWithDefaultValueGenerators()
        {
            if (!m_HasDefaultValueGeneratorDictionariesInit)
            {
                InitDefaultValueGeneratorDictionaries();
            }

            return m_TypeIdDefaultValueGenerators.Keys.Concat(m_TypeDefaultValueGenerators.Keys).Distinct();
        }

        /// <summary>
        /// Yields generators registered for exactly this type id, higher priority buckets first;
        /// inside a bucket, registration order is kept. For example, priorities 10 and 5 yield the
        /// 10 bucket first.
        /// </summary>
        private IEnumerable<IHmiGadgetPropertyDefaultValueGenerator> _GetHmiDefaultValueGeneratorsForProperty(PropertyDefinitionBase property, string TypeId)
        {
            if (m_TypeIdDefaultValueGenerators.TryGetValue(property, out var dictionary))
            {
                foreach (var current in dictionary.OrderByDescending(pair => pair.Key))
                {
                    foreach (var entry in current.Value)
                    {
                        if (entry.Item1 == TypeId)
                        {
                            yield return entry.Item2;
                        }
                    }
                }
            }
        }

        private IEnumerable<IHmiGadgetPropertyDefaultValueGenerator> _GetHmiDefaultValueGeneratorsForProperty(PropertyDefinitionBase property, Type Type)
        {
            if (m_TypeDefaultValueGenerators.TryGetValue(property, out var dictionary))
            {
                foreach (var current in dictionary.OrderByDescending(pair => pair.Key))
                {
                    foreach (var entry in current.Value)
                    {
                        // Types are compared by FullName rather than by reference, so two Type
                        // objects with the same full name are treated as the same.
                        if (entry.Item1.FullName == Type.FullName)
                        {
                            yield return entry.Item2;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Yields candidate generators in search order: first all matches for the gadget's type id
        /// (if it has one), then matches for its runtime type, then for each base type up to
        /// object.
        /// </summary>
        public IEnumerable<IHmiGadgetPropertyDefaultValueGenerator> GetHmiDefaultValueGeneratorsForProperty(PropertyDefinitionBase property, IHmiGadget target)
        {
            if (!m_HasDefaultValueGeneratorDictionariesInit)
            {
                InitDefaultValueGeneratorDictionaries();
            }


            // Initialisation runs before this check, so even a null target builds the tables; a
            // null target then yields nothing.
            if (target == null)
            {
                yield break;
            }

            if (target is ITypedById typedTarget)
            {
                // ToList fully evaluates the lookup before yielding, so the priority sort finishes
                // before the caller sees the first generator.
                foreach (var generator in _GetHmiDefaultValueGeneratorsForProperty(property, typedTarget.TypeId).ToList())
                {
                    yield return generator;
                }
            }

            Type currentType = target.GetType();

            while (currentType != null)
            {
                foreach (var generator in _GetHmiDefaultValueGeneratorsForProperty(property, currentType).ToList())
                {
                    yield return generator;
                }

                // BaseType of object is null, which ends the walk.
                currentType = currentType.BaseType;
            }
        }

        /// <summary>
        /// Returns true only when some generator supplied a value; otherwise value keeps the
        /// property's own DefaultValue.
        /// </summary>
        public bool TryGetDefaultValueForProperty(PropertyDefinitionBase prop, object target, out object value, bool setInheritanceInfo = true)
        {
            value = prop.DefaultValue;

            if (target == null)
            {
                return false;
            }

            // A non-null target that is not an IHmiGadget gets the plain default and false.
            if (target is not IHmiGadget)
            {
                return false;
            }

            var castedTarget = target as IHmiGadget;

            // The first generator whose GetDefaultValue returns true wins; the rest are not asked,
            // so a type-id match overrides any type-based one.
            foreach (var generator in GetHmiDefaultValueGeneratorsForProperty(prop, castedTarget))
            {
                if (generator.GetDefaultValue(castedTarget, out var val, setInheritanceInfo))
                {
                    value = val;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Ignores whether a generator matched; the cast result is either a generator's value or
        /// the property's DefaultValue.
        /// </summary>
        public T GetDefaultValueForProperty<T>(PropertyDefinitionBase<T> prop, object target, bool setInheritanceInfo = true)
        {
            TryGetDefaultValueForProperty(prop, target, out object val, setInheritanceInfo);
            return (T)val;
        }

        #endregion

        /// <summary>
        /// Returns the metadata registered for the path, or null when none is.
        /// </summary>
        public HmiGadgetCategoryMetadata GetMetadataForCategory(string path)
        {
            HmiGadgetCategoryMetadata result;

            lock (GadgetCategoryMetadataLoadLocker)
            {
                if (m_CategoryMetadata == null)
                {
                    m_CategoryMetadata = new();
                    // When two metadata entries share a path, the later one in import order
                    // replaces the earlier.
                    foreach (var metadata in m_ImportedCategoryMetadata.Select(lazy => lazy.Value).ToList())
                    {
                        m_CategoryMetadata[metadata.Path] = metadata;
                    }
                }
            }

            // The lookup runs outside the lock; the dictionary is fully filled before the lock is
            // released.
            m_CategoryMetadata.TryGetValue(path, out result);

            return result;
        }

        /// <summary>
        /// Returns only the options that every target offers. For example, targets giving {a,b,c},
        /// {b,c} and {c,d} result in {c}.
        /// </summary>
        public static IEnumerable<TRes> GetIntersectOfOptions<TRes, TTarget>(Func<TTarget, IEnumerable<TRes>> getter, IEnumerable<TTarget> targets)
        {
            HashSet<TRes> resultSet = null;
            foreach(var target in targets)
            {
                if (resultSet == null)
                {
                    // The first target seeds the set; each later one narrows it with
                    // IntersectWith.
                    resultSet = new HashSet<TRes>(getter(target));
                }
                else
                {
                    resultSet.IntersectWith(getter(target));
                }
            }

            // With no targets the set is never created and an empty sequence is returned.
            return resultSet ?? Enumerable.Empty<TRes>();
        }

        /// <summary>
        /// Forces the lazy list on first access; ExtractLinksFromGadgets reads the same list.
        /// </summary>
        public IEnumerable<PropertyDefinitionBase<HmiLinkBase>> HmiLinkProperties => this.m_HmiLinkProperties.Value;

        /// <summary>
        /// Gibt alle in den übergebenen Gadgets enthaltenen Links für alle in <see cref="m_HmiLinkProperties"/> enthaltenen zurück
        /// </summary>
        /// <param name="gadgets"></param>
        /// <returns></returns>
        public IEnumerable<Tuple<IHmiGadget, HmiLinkBase, PropertyDefinitionBase<HmiLinkBase>>> ExtractLinksFromGadgets(
            IEnumerable<IHmiGadget> gadgets,
            bool ignoreNull = true
        )
        {
            // Lazily yields one (gadget, link, property) tuple for each link property that the
            // gadget defines; null gadgets are skipped.
            foreach(IHmiGadget gadget in gadgets)
            {
                if (gadget != null)
                {
                    foreach (var property in this.m_HmiLinkProperties.Value)
                    {
                        if (property.IsDefinedFor(gadget))
                        {
                            HmiLinkBase value = property.Get(gadget);
                            // When ignoreNull is false, properties whose value is null are still
                            // reported, with a null link in the tuple.
                            if (!ignoreNull || value != null)
                            {
                                yield return new(gadget, value, property);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the exporter table on first use under the same lock as Exporters; returns null
        /// when no exporter has the key.
        /// </summary>
        public IHmiTemplateExporter GetExporterForKey(string exportKey)
        {
            lock (TemplateExporterLoadLocker)
            {
                if (m_ExporterDictionary == null)
                {
                    InitExporters();
                }
            }

            m_ExporterDictionary.TryGetValue(exportKey, out var exporter);
            return exporter;
        }
        #region SelectVariableDialog - Template Views
        
        /// <summary>
        /// Returns a predicate for the select-variable dialog built from the property's validation
        /// for all given targets, or null when no validator exists for this key.
        /// </summary>
        public Func<IDialogItemWrapper, bool> CreateVariableDialogFilter(
            PropertyDefinitionBase prop, 
            object[] targets
        )
        {
            var propValidator = ValidationManager.Current.BuildMultiValidation<IDialogItemWrapper>(targets, prop, LinkDialogTargetKey);
            if (propValidator != null)
            {
                return obj =>
                {
                    foreach (var result in propValidator(obj))
                    {
                        // An item is rejected as soon as one result is Error level or higher;
                        // warnings and lower still pass.
                        if (result.Level >= ValidationResult.Levels.Error)
                        {
                            return false;
                        }
                    }

                    return true;
                }
                ;
            }

            // Null rather than an always-true filter, so callers can tell that no filtering
            // applies.
            return null;
        }

        #endregion
    }
}
