/*
 * A value pair of a library type reference and a retain flag that defaults to false.
 */
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;

namespace RALROVO.SharkPLC.IDE.Views.Dialog.ImportModbusTable
{
    struct VariableDefinition
    {
        public LibraryElementReference TypeReference;

        public bool Retain;
    }
}
