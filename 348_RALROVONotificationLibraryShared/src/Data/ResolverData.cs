/*
 * Collects named property values under a common prefix for later lookup by full name. Add stores
 * each value with its type under "prefix.name"; GetItem and GetItems read them back.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.NotificationLibrary.Shared.Data {
    public class ResolverData {

        #region private properties

        //Dictionary of ResolverDataItem, where key = propertyNameWithPrefix
        private Dictionary<String, ResolverDataItem> m_ResolverDataItems;

        private string ResolverPrefix { get; }
        #endregion

        #region constructors

        public ResolverData(String resolverPrefix) {
            m_ResolverDataItems = new Dictionary<String, ResolverDataItem>();
            ResolverPrefix = resolverPrefix;
        }
        #endregion

        /// <summary>
        /// Add ResolverResult
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="propertyType"></param>
        /// <param name="propertyValue"></param>
        public void Add(string propertyName, Type propertyType, object propertyValue) {
            // With prefix GROUP and name Version the key is "GROUP.Version".
            var propertyNameWithPrefix = string.Format("{0}.{1}", ResolverPrefix, propertyName);

            // The indexer overwrites, so adding the same property name twice keeps only the last
            // value instead of throwing.
            m_ResolverDataItems[propertyNameWithPrefix] = new ResolverDataItem(propertyNameWithPrefix, propertyName, propertyType, propertyValue);
        }

        public IEnumerable<ResolverDataItem> GetItems() {
            // Returns the dictionary's live value collection, so items added later also appear in
            // it.
            return m_ResolverDataItems.Values;
        }
        /// <summary>
        /// Get ResolverDataItem by property name, with prefix
        /// </summary>
        /// <param name="propertyNameWithPrefix"></param>
        /// <returns>ResolverDataItem or null</returns>
        public ResolverDataItem GetItem(String propertyNameWithPrefix) {
            // A missing key returns null rather than throwing; a null key makes ContainsKey throw
            // ArgumentNullException.
            if (m_ResolverDataItems.ContainsKey(propertyNameWithPrefix)) {
                return m_ResolverDataItems[propertyNameWithPrefix];
            }
            else
                return null;
        }
    }
}
