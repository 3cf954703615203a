using System.Collections.Generic;
using System.ComponentModel;

using RALROVO.ApplicationModel;

namespace RALROVO.SharkPLC.IDE.Views.HmiUserDatasetEditor
{
    /// <summary>
    /// Editor row view with change tracking and error notification.
    /// </summary>
    public interface IDatasetEntryView : IViewModel, INamedEntry, INotifyPropertyChanged, INotifyDataErrorInfo
    {
        /// <summary>
        /// True while the row holds edits that are not yet committed.
        /// </summary>
        bool HasChange { get; }
        /// <summary>
        /// True when the row's current state prevents a commit.
        /// </summary>
        bool IsBlockingCommit { get; }

        /// <summary>
        /// Non-mutating. Queries the consensus about the given candidate value for given propety; does not cause the consensus state to change and no property changed events to be raised.
        /// Semantics:
        /// - If propertyName is "Name"
        /// - Does the candidate name violate lexical name rules?
        /// </summary>
        /// <param name="propertyName">Non-null view-model property name</param>
        /// <param name="candidate">value of that property</param>
        /// <returns></returns>
        IReadOnlyList<ValidationError> ValidateProperty(string propertyName, object candidate);
    }
}
