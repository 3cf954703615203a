/*
 * Collects named values under a shared prefix, keyed as "prefix.name". Example: prefix "GROUP" and
 * name "Version" give the key "GROUP.Version", which is also the key GetItem expects.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.NotificationLibrary.Shared.Data
{
    public class ResolverData
    {
        private string ResolverPrefix { get; }
        private Dictionary<string, ResolverDataItem> m_ResolverDataItems;

        public ResolverData(String resolverPrefix)
        {
            this.m_ResolverDataItems = new Dictionary<string, ResolverDataItem>();
            this.ResolverPrefix = resolverPrefix;
        }

        public void Add(String propertyName, Type propertyType, object propertyValue)
        {
            var propNameWithPrefix = String.Format("{0}.{1}", ResolverPrefix, propertyName);
            // Adding the same name again replaces the earlier item instead of throwing.
            this.m_ResolverDataItems[propNameWithPrefix] = new ResolverDataItem(propNameWithPrefix, propertyName, propertyType, propertyValue);
        }

        public IEnumerable<ResolverDataItem> GetItems()
        {
            return this.m_ResolverDataItems.Values;
        }

        /// <summary>
        /// Returns null when the prefixed key is absent.
        /// </summary>
        public ResolverDataItem GetItem(String propertyNameWithPrefix)
        {
            ResolverDataItem ret = null;
            if (m_ResolverDataItems.ContainsKey(propertyNameWithPrefix))
            {
                ret = m_ResolverDataItems[propertyNameWithPrefix];
            }

            return ret;
        }

    }
    /// <summary>
    /// Read-only record of one value: both forms of its name, its declared type and the value
    /// itself.
    /// </summary>
    public class ResolverDataItem
    {
        public ResolverDataItem(String propertyNameWithPrefix, String propertyName, Type propertyType, object propertyValue)
        {
            this.PropertyNameWithPrefix = propertyNameWithPrefix;
            this.PropertyName = propertyName;
            this.PropertyType = propertyType;
            this.PropertyValue = propertyValue;
        }

        public String PropertyNameWithPrefix { get; }
        public String PropertyName { get; }

        public Type PropertyType { get; }

        public object PropertyValue { get; }
    }
}
