using System;
using System.ComponentModel.Composition;
using RALROVO.ApplicationModel.Infrastructure;

namespace RALROVO.ApplicationModel.Definitions.CompositionAttributes
{
    /// <summary>Exports a task bundle definition; the base module registers it with the task manager.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public class TaskBundleAttribute : ExportAttribute
    {
        public TaskBundleAttribute()
            : base(typeof(TaskBundleDefinition))
        {
        }
    }
}
