/*
 * Holds the state of a dialog that imports a Modbus table: an error message, a hint message and an
 * import result of new variables and mappings. The constructor builds an ImportModbusTableTool and
 * passes the editor itself to it. That tool can then write the messages and call SetResult on this
 * same object.
 */
using System.Collections.Generic;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.SharkPLC.IDE.Definitions.Modbus.TableImportExport;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;

namespace RALROVO.SharkPLC.IDE.Views.Dialog.ImportModbusTable
{
    internal sealed class ImportModbusTableEditorResult
    {
        public Dictionary<string, VariableDefinition> NewVariables { get; set; }

        public List<MappedVariableNode> Mappings { get; set; }
    }

    internal sealed class ImportModbusTableEditor : DialogLogicBase<ImportModbusTableEditorResult>
    {
        private string m_ErrorMessage;
        private string m_HintMessage;

        public string ErrorMessage
        {
            get { return m_ErrorMessage; }
            set { ChangeProperty(ref m_ErrorMessage, value, nameof(ErrorMessage)); }
        }

        public string HintMessage
        {
            get { return m_HintMessage; }
            set { ChangeProperty(ref m_HintMessage, value, nameof(HintMessage)); }
        }

        public ImportModbusTableTool Tool { get; private set; }

        public ImportModbusTableEditor(TableTarget target, IReadOnlyList<IModbusItemPrototype> prototypes, string defaultModule)
        {
            Tool = new ImportModbusTableTool(this, target, prototypes, defaultModule);
        }

        /// <summary>
        /// Result is always stored, even for invalid input. HasResult follows isValid, so an
        /// invalid import keeps its data but is flagged as having no usable result.
        /// </summary>
        internal void SetResult(bool isValid, ImportModbusTableEditorResult result)
        {
            Result = result;
            HasResult = isValid;
        }
    }
}
