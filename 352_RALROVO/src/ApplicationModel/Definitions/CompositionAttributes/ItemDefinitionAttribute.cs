using System;
using System.ComponentModel.Composition;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.ApplicationModel.Definitions.CompositionAttributes
{
    /// <summary>
    /// Exports a definition chunk (a property definition, a command implementation, grid rules,
    /// metadata) for the modules' auto registration; the item types it belongs to are given by
    /// Definition attributes beside it, and a chunk without any is global.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Class, AllowMultiple = false)]
    public class ItemDefinitionAttribute : ExportAttribute
    {
        public ItemDefinitionAttribute()
            : base(typeof(IDefinitionChunk))
        {
        }
    }
}
