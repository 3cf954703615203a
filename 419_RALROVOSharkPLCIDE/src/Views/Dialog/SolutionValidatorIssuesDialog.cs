using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.SharkPLC.IDE.Infrastructure;
using RALROVO.SharkPLC.IDE.Solution.Resources;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    /// <summary>
    /// Dialog to display issues found during solution validation
    /// </summary>
    public class SolutionValidatorIssuesDialog : DialogLogicBase<object>
    {
        #region Fields

        private string m_HintMessage;
        private IEnumerable<SolutionValidatorTask> m_DetectedIssues;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Hint message
        /// </summary>
        public string HintMessage
        {
            get { return m_HintMessage; }
            private set { DoPropertyChange(ref m_HintMessage, nameof(HintMessage), value); }
        }

        /// <summary>
        /// Detected issues
        /// </summary>
        public IEnumerable<SolutionValidatorTask> DetectedIssues
        {
            get { return m_DetectedIssues; }
            private set { DoPropertyChange(ref m_DetectedIssues, nameof(DetectedIssues), value); }
        }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Create and initialize dialog for displaying issues found during solution validation
        /// </summary>
        /// <param name="detectedIssues">Detected issues</param>
        public SolutionValidatorIssuesDialog(IEnumerable<SolutionValidatorTask> detectedIssues)
        {
            // The issues are shown as given; the dialog does not copy or filter them.
            DetectedIssues = detectedIssues;

            UpdateResult();
        }

        #endregion Constructors

        #region Methods

        private void UpdateResult()
        {
            // The dialog has no value to return; HasResult true only lets it be confirmed.
            HintMessage = Strings.FixSolutionMessage;
            HasResult = true;
        }

        #endregion Methods
    }
}
