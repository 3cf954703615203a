using System;
using System.ComponentModel.Composition;

namespace RALROVO.ApplicationModel.Definitions.CompositionAttributes
{
    /// <summary>
    /// Exports a static subscription (an IDisposable) under the "event_subscription" contract;
    /// the base module reads each one at start, which makes the subscription.
    /// </summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public class EventSubscriptionAttribute : ExportAttribute
    {
        public EventSubscriptionAttribute()
            : this(null)
        {
        }

        public EventSubscriptionAttribute(string id)
            : base("event_subscription", typeof(IDisposable))
        {
            Id = id;
        }

        public string Id { get; private set; }
    }
}
