/*
 * Holds one resolved property: its prefixed key, bare name, type and value, all set once by the
 * constructor and read-only afterwards.
 */
using System;
namespace RALROVO.NotificationLibrary.Shared.Data {
    public class ResolverDataItem {
        public ResolverDataItem(string propertyNameWithPrefix, String propertyName, Type propertyType, object propertyValue) {
            PropertyNameWithPrefix = propertyNameWithPrefix;
            PropertyName = propertyName;
            PropertyType = propertyType;
            PropertyValue = propertyValue;
        }

        public String PropertyNameWithPrefix { get; }
        public String PropertyName { get; }
        public Type PropertyType { get; }
        public Object PropertyValue { get; }
    }
}
