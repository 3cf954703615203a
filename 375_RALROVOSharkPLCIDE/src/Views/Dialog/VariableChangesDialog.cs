/*
 * Shows the lists of reinitialized and removed variables for confirmation. Each list's section is
 * visible only when that list has entries. The result is fixed at true from construction.
 */
namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    using System.Collections.Generic;
    using System.Windows;
    using RALROVO.SharkPLC.IDE.Definitions.Tasks;
    using RALROVO.ApplicationModel.View.Dialog;

    public class VariableChangesDialog : DialogLogicBase<bool>
    {
        #region Private fields

        private IReadOnlyList<ReinitializedVariable> m_ResetVariables;
        private IReadOnlyList<RemovedVariable> m_RemovedVariables;

        #endregion Private fields

        #region Properties

        public IReadOnlyList<ReinitializedVariable> ResetVariables => m_ResetVariables;
        public IReadOnlyList<RemovedVariable> RemovedVariables => m_RemovedVariables;

        public Visibility RemovedVariablesVisibility => RemovedVariables.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        public Visibility ResetVariablesVisibility => ResetVariables.Count > 0 ? Visibility.Visible : Visibility.Collapsed;

        #endregion Properties

        #region Constructors

        public VariableChangesDialog(IReadOnlyList<ReinitializedVariable> resetVariables, IReadOnlyList<RemovedVariable> removedVariables)
        {
            m_ResetVariables = resetVariables;
            m_RemovedVariables = removedVariables;
            // The dialog offers no choice here: the result is true and marked available
            // immediately.
            Result = true;
            HasResult = true;
        }

        #endregion Constructors
    }
}
