/*
 * Attaches property values to a target object as metadata chunks, built from setters through
 * FactoryInitializer. A read gets the target's Definition from DefinitionManager and takes the
 * MetadataDefinition chunks whose Target passes the filter. It then returns the values of those
 * setters whose Property is the requested one and whose Value is a T. The default filter compares
 * by reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.ApplicationModel.Infrastructure.Document
{
    public class MetadataDefinition : IDefinitionChunk
    {
        /// <summary>
        /// Resolved once, when this class is initialized, which starts the lazy lookup of the
        /// manager.
        /// </summary>
        private static readonly DefinitionManager m_DefinitionManager = DefinitionManager.Current;

        private static readonly Func<object, object, bool> m_DefaultTargetFilter = (x, y) => x == y;

        public readonly FactoryInitializer Initializer;
        public readonly object Target;

        private MetadataDefinition(object target, FactoryInitializer initializer)
        {
            Initializer = initializer;
            Target = target;
        }

        public static MetadataDefinition Create(object target, params object[] subitems)
        {
            return new MetadataDefinition(target, FactoryInitializer.Create(subitems));
        }

        public static T GetValue<T>(object target, PropertyDefinitionBase<T> metadataprop)
        {
            // Yields default(T) when no setter matches.
            return GetAllValues(target, metadataprop).FirstOrDefault();
        }

        public static T GetValue<T>(object target, PropertyDefinitionBase<T> metadataprop, Func<object, object, bool> originalTargetFilter = null)
        {
            return GetAllValues(target, metadataprop, originalTargetFilter).FirstOrDefault();
        }

        public static IEnumerable<T> GetAllValues<T>(object target, PropertyDefinitionBase<T> metadataprop, Func<object, object, bool> originalTargetFilter = null)
        {
            originalTargetFilter = originalTargetFilter ?? m_DefaultTargetFilter;
            var def = from d
                      in m_DefinitionManager.GetDefinition(target).Metadata[typeof(MetadataDefinition).ToString()].OfType<MetadataDefinition>()
                      where originalTargetFilter(target, d.Target)
                      from z in d.Initializer.Setters
                      select z;

            // The join of a one-item sequence keeps only setters for exactly this property, and
            // values of another type are dropped.
            return from x in Enumerable.Repeat(metadataprop, 1).Join(def, i => i, j => j.Property, (i, j) => j.Value)
                   where x is T
                   select (T)x;
        }
    }
}
