#region Using directives

using System;
using System.ComponentModel.Composition;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;

#endregion

namespace RALROVO.SharkPLC.IDE.Definitions.DeviceEditorFactory
{
    /// <summary>
    /// Metadata of device editor factories
    /// </summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class DeviceEditorFactoryAttribute : ExportAttribute, IDeviceEditorFactoryMetadata
    {
        /// <summary>
        /// Initialize a new instance of the class
        /// </summary>
        /// <param name="priority">Priority of the attribute</param>
        /// <param name="id">ID of editor to be used as identifier for editing</param>
        public DeviceEditorFactoryAttribute(
            int priority,
            string id)
        {
            // Priority decides the order in which factories are asked; this hardware factory uses
            // 0.
            Priority = priority;
            Id = id;
        }

        /// <inheritdoc/>
        public int Priority { get; }

        /// <inheritdoc/>
        public string Id { get; }
    }
}
