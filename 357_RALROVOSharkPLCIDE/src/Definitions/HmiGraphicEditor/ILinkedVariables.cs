using System.Collections.Generic;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    /// <summary>
    /// Simply indicates that an element has a variable link.
    /// </summary>
    public interface ILinkedVariables
    {
        IEnumerable<LinkedVariable> LinkedVariables { get; }
    }
}
