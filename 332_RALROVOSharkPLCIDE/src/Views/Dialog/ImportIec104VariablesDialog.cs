/*
 * Dialog shell for importing variables for a list of IEC 104 prototypes. The constructor passes
 * the prototypes and default module to an ImportIec104VariablesTool created with this dialog as
 * its owner, and the result is set from outside through SetResult.
 */
using System.Collections.Generic;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Collections;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class ImportIec104VariablesDialogResult
    {
        public Dictionary<string, VariableDefinition>   NewVariables    { get; internal set; }
        public List<MappedVariableNode>                 Mappings        { get; internal set; }
    }


    public class ImportIec104VariablesDialog : DialogLogicBase<ImportIec104VariablesDialogResult>
    {
        private string m_ErrorMessage;
        private string m_HintMessage;

        public ImportIec104VariablesTool Tool { get; private set; }

        public ImportIec104VariablesDialog(IReadOnlyList<Iec104Prototype> prototypes, string defaultModule)
        {
            Tool = new ImportIec104VariablesTool(this, defaultModule, prototypes);
        }

        /// <summary>
        /// Result is stored even when isValid is false, so a result object may exist while
        /// HasResult is false.
        /// </summary>
        internal void SetResult(bool isValid, ImportIec104VariablesDialogResult result)
        {
            Result = result;
            HasResult = isValid;
        }

        public string ErrorMessage
        {
            get { return m_ErrorMessage; }
            set { DoPropertyChange(ref m_ErrorMessage, nameof(ErrorMessage), value); }
        }

        public string HintMessage
        {
            get { return m_HintMessage; }
            set { DoPropertyChange(ref m_HintMessage, nameof(HintMessage), value); }
        }

        /// <summary>
        /// The tool is disposed together with the dialog.
        /// </summary>
        protected override void OnDisposed()
        {
            base.OnDisposed();
            Tool?.Dispose();
        }
    }
}
