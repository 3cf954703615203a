using System;
using System.ComponentModel.Composition;

namespace RALROVO.ApplicationModel.Definitions.CompositionAttributes
{
    /// <summary>
    /// The metadata of an exported routed command (ICommandMetadata): whether its executions can be
    /// cancelled. A command exported without it supports cancellation.
    /// </summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public class CommandMetadataAttribute : Attribute, ICommandMetadata
    {
        public CommandMetadataAttribute(bool supportsCancellation)
        {
            SupportsCancellation = supportsCancellation;
        }

        public bool SupportsCancellation { get; private set; }
    }
}
