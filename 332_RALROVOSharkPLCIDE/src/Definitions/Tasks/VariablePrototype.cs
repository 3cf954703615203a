/*
 * Pairs a variable reference with its raw input text, type string and retain flag.
 */
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks {

    public struct VariablePrototype {
        public VariableModelReference Reference;
        public string RawInput;
        public string TypeString;

        public bool Retain;
    }
}
