using System.Collections.Generic;

using RALROVO.ApplicationModel;

namespace RALROVO.SharkPLC.IDE.Views.HmiUserDatasetEditor
{
    /// <summary>
    /// Validates a child entry against its siblings and parent.
    /// </summary>
    public interface IEntryScopeProvider<TEntry> where TEntry : class, IDatasetEntryView
    {
        /// <summary>
        /// SCOPE VALIDATION API: Non-mutating. Queries the greater structural context surrounding this editor view hosting the given child instance editor view, validating the given candidate value (for an interested propety)
        /// </summary>
        /// <param name="child">The child entry</param>
        /// <param name="propertyName">non-null view-model property name</param>
        /// <param name="candidateValue">candidate value for the property</param>
        /// <returns></returns>
        IReadOnlyList<ValidationError> ValidateInScope(TEntry child, string propertyName, object candidateValue);
    }

}
