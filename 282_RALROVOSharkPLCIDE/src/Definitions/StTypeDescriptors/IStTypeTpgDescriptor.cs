using System.Collections.Generic;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;

namespace RALROVO.SharkPLC.IDE.Definitions.StTypeDescriptors
{
    /// <summary>
    /// Base descriptor for any IStTypeEditorTemplate
    /// </summary>
    public interface IStTypeTpgDescriptor : IStTypeDescriptor
    {
        /// <summary>
        /// Determines value type of the editor
        /// </summary>
        System.Type ValueType { get; }

        /// <summary>
        /// Lists default states for the template
        /// </summary>
        /// <returns>Collection of state descriptions</returns>
        IEnumerable<IStateDescription> GetDefaultStates();
    }
}
