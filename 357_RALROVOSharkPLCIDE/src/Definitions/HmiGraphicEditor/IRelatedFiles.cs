/*
 * Lets an element expose the files it refers to as RelatedFileInfo entries.
 */
using System.Collections.Generic;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    public interface IRelatedFiles
    {
        IEnumerable<RelatedFileInfo> RelatedFiles { get; }
    }
}
