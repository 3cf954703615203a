using System;
using System.ComponentModel.Composition;
using RALROVO.ApplicationModel.Infrastructure;

namespace RALROVO.ApplicationModel.Definitions.CompositionAttributes
{
    /// <summary>
    /// Exports a tool view; once the application is initialized the base module registers it
    /// with the region named (e.g. "Anchorables").
    /// </summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class ToolViewAttribute : ExportAttribute
    {
        public ToolViewAttribute(string regionName = null)
            : base(typeof(IToolView))
        {
            RegionName = regionName;
        }

        public string RegionName { get; private set; }
    }
}
