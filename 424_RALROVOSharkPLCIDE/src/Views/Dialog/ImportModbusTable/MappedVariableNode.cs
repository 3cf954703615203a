/*
 * Pairs a line number with a reference to a variable model.
 */
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;

namespace RALROVO.SharkPLC.IDE.Views.Dialog.ImportModbusTable
{
    struct MappedVariableNode
    {
        public int Line;
        public VariableModelReference VariableModelReference;
    }
}
