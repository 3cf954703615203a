using System;
using System.ComponentModel.Composition;

namespace RALROVO.ApplicationModel.Definitions.CompositionAttributes
{
    /// <summary>
    /// Exports a LookupAction&lt;T&gt; (contract "lookup_subscription"); the base module subscribes it
    /// to the global lookup's key. The id only names the action.
    /// </summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public class LookupActionAttribute : ExportAttribute
    {
        public LookupActionAttribute(string key, string id = "")
            : base("lookup_subscription", typeof(object))
        {
            Key = key;
            Id = id ?? string.Empty;
        }

        /// <summary>A flag some modules give instead of an id; what it meant never came, it is kept only.</summary>
        public LookupActionAttribute(string key, bool flag)
            : this(key, string.Empty)
        {
            Flag = flag;
        }

        public string Key { get; private set; }

        public string Id { get; private set; }

        public bool Flag { get; private set; }
    }
}
