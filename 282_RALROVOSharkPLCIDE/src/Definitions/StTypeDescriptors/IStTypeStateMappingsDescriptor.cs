using System.Collections.Generic;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;

namespace RALROVO.SharkPLC.IDE.Definitions.StTypeDescriptors
{
    /// <summary>
    /// Probides methods to map binary data to state description (valid for types that use TextualPropertyGridComboEditorControl)
    /// </summary>
    public interface IStTypeStateMappingsDescriptor : IStTypeDescriptor
    {
        /// <summary>
        /// Returns list of default state mappings for the editor
        /// </summary>
        /// <param name="type">type</param>
        /// <returns></returns>
        IEnumerable<IStateMapping> GetDefaultStateMappings(Type type);
    }
}
