namespace RALROVO.SharkPLC.IDE.Definitions
{
    #region Framework Namespaces.

    using System;
    using System.Collections.Generic;
    using System.Linq;

    using RALROVO.ApplicationModel.Infrastructure;
    using RALROVO.ApplicationModel.Infrastructure.Document;
    using RALROVO.Core.Extensions;

    #endregion Framework Namespaces.

    public static class ConfigurationHelpers
    {
        #region Properties.

        /// <summary>
        /// Shared sentinel returned when no aggregable implementation exists;
        /// GetAffectedConfigurations tests for it by reference.
        /// </summary>
        private static readonly PropertyDictionary[] m_Empty = new PropertyDictionary[0];

        private static readonly Item[] m_EmptyItems = new Item[0];

        #endregion Properties.

        #region Methods.

        public static PropertyDefinitionBase GetAggregablePropertyImplementation(
            PropertyDefinitionBase property,
            object target)
        {
            if (target == null)
            {
                return null;
            }

            property = property.GetImplementingPropertyFor(target);

            // Only a closed form of the aggregable generic definition qualifies; a non-generic
            // implementation would make GetGenericTypeDefinition throw, so the implementation
            // found is expected to be generic.
            return ((property == null) || (property.GetType()
                .GetGenericTypeDefinition() != typeof(AggregablePropertyDefinition<>)))
                       ? null
                       : property;
        }

        public static IEnumerable<PropertyDictionary> GetAffectedDictionaries(
            PropertyDefinitionBase property,
            object target)
        {
            PropertyDefinitionBase p = GetAggregablePropertyImplementation(property, target);
            if (p == null)
            {
                return m_Empty;
            }
            else
            {
                // The dynamic call binds at run time to the closed generic type, so the element
                // type of the aggregable definition need not be known here.
                return ((dynamic)p).GetModifiedRepository(target);
            }
        }

        public static IEnumerable<Item> GetAffectedConfigurations(
            PropertyDefinitionBase property,
            object target)
        {
            IEnumerable<PropertyDictionary> affectedDictionaries = GetAffectedDictionaries(property, target);
            // Reference comparison with the shared empty array is how an unresolved property is
            // detected; any other empty sequence from the repository still goes through the join
            // and yields nothing.
            return (affectedDictionaries == m_Empty) ? m_EmptyItems :
                (from c in
                     GlobalContext.LookupManager.GlobalLookup["configuration"].OfType<Item>()
                 join i in affectedDictionaries on c.GetConfigurationBackstore() equals i
                 select c);
        }

        /// <summary>
        /// Utility method that navigates up the parent hierarchy to find the Root Configuration Item, and then 
        /// sets the Item’s backing store as the top of the property change Document.
        /// </summary>
        /// 
        /// <returns> The Root Configuration Item. </returns>
        public static Item SetRootConfigurationAsActive()
        {
            var bs = PropertyBackingStore.Current;
            var configurationItems = GlobalContext.LookupManager.GlobalLookup["configuration"];
            var rootConfiguration = configurationItems
                .Where(xx => ItemProperties.IsActiveConfigurationRootProperty.Get(xx)).FirstOrDefault() as Item;

            // The chain is built from the first configuration in the lookup, not from the active
            // root found above; ancestors are reversed to run outermost first and anything above
            // the outermost configuration is dropped.
            var dictionaries = (configurationItems.First() as Item).ParentsAndSelf().Reverse().OfType<Item>()
                .SkipWhile(y => y.TypeId != "configuration")
                .Select(y => y.GetConfigurationBackstore()).ToArray();
            bs.ReplaceChain(dictionaries);
            return rootConfiguration;
        }

        /// <summary>
        /// Utility method that navigates up the parent hierarchy to find the Active Configuration Item 
        /// (in relation to the passed Item), and then sets the Configuration as the top of the property
        /// change Document.
        /// </summary>
        /// 
        /// <param name="property"> The Property Change Definition for which the Configuration should be set. </param>
        /// 
        /// <param name="target"> The Item to which the Property applies. </param>
        /// 
        /// <returns> The Root Configuration Item. </returns>
        /// 
        public static Item SetConfigurationForProperty(PropertyDefinitionBase property, object target)
        {
            var bs = PropertyBackingStore.Current;

            var rootConfiguration = GlobalContext.LookupManager.GlobalLookup["configuration"].Where(xx
                => 
                ItemProperties.IsActiveConfigurationRootProperty.Get(xx)).FirstOrDefault() as Item;

            var configurationItems = GetAffectedConfigurations(property, target);

            var activeConfiguration = rootConfiguration;
            // Walks from the active root toward the tree root until it reaches a configuration
            // whose backstore the property modifies; if none is found the chain is left unchanged.
            while (activeConfiguration != null && !configurationItems.Contains(activeConfiguration))
            {
                activeConfiguration = activeConfiguration.Parent as Item;
            }

            if (activeConfiguration != null)
            {
                // Only the single matching configuration becomes the chain, so changes land in
                // that layer rather than in the root's.
                bs.ReplaceChain(new[] { activeConfiguration.GetConfigurationBackstore() });
            }

            // The active root is returned, not the matched configuration, so a caller can later
            // pass it to RestoreBackedUpConfiguration.
            return rootConfiguration;
        }

        /// <param name="previousConfiguration"> Configuration item to be restored. </param>
        /// 
        public static void RestoreBackedUpConfiguration(Item previousConfiguration)
        {
            // Rebuilds the same outermost-first chain as SetRootConfigurationAsActive, but
            // starting from the item that is passed in.
            var dictionaries = previousConfiguration.ParentsAndSelf().Reverse().OfType<Item>()
                .SkipWhile(y => y.TypeId != "configuration")
                .Select(y => y.GetConfigurationBackstore()).ToArray();
            PropertyBackingStore.Current.ReplaceChain(dictionaries);
        }

        #endregion Methods.
    }
}
