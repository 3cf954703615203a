using System;

namespace RALROVO.EvaluationEngine.FBD.UI
{
    /// <summary>
    /// Contract for a plug-in mapping editor; each implementation is told apart by its
    /// MappingEditorGUID, so that value must be unique.
    /// </summary>
    public interface IMappingEditor
    {
        /// <summary>
        /// Unique identifier of the MappingEditor
        /// </summary>
        Guid MappingEditorGUID { get; }

        /// <summary>
        /// Description of the MappingEditor
        /// </summary>
        String Description { get; }

        /// <summary>
        /// Given an evaluation, show the user a UI to configure it
        /// </summary>
        void ShowMappings(string project_path, Evaluation evaluation);
    }
}
