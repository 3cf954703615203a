using System.Collections.Generic;

using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel
{
    /// <summary>
    /// Provides the extra properties and the arguments for a transform.
    /// </summary>
    public interface ITransformArgsContext
    {
        /// <summary>
        /// Add properties for ITransformArgs -> these will be associated with "index".
        /// </summary>
        IEnumerable<PropertyDefinitionBase> VirtualProperties { get; }
        
        /// <summary>
        /// Builds the transform arguments for the current context.
        /// </summary>
        TransformArgsBase Args();
    }
}
