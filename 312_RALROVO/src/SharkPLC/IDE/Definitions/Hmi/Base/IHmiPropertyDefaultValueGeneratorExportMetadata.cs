using System;
using System.ComponentModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Hmi.Base
{
    /// <summary>
    /// Array metadata is ordered by priority, lowest first, so the later entries win.
    /// </summary>
    public interface IHmiPropertyDefaultValueGeneratorExportMetadata
    {
        /// <summary>
        /// Ordered by priority, lowest to highest
        /// </summary>
        [DefaultValue(null)]
        Type[] ItemTypes
        {
            get;
        }

        /// <summary>
        /// Ordered by priority, lowest to highest
        /// </summary>
        [DefaultValue(null)]
        string[] TypeIds
        {
            get;
        }

        /// <summary>
        /// Ordered by priority, lowest to highest
        /// </summary>
        [DefaultValue(100)]
        int[] Priority
        {
            // Defaults to 100 when an export gives no priority.
            get;
        }
    }
}
