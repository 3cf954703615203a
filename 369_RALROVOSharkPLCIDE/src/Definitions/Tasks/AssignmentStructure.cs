/*
 * Holds the data for one statement. The template reads its fields by name: instance, iscall, node
 * and args.
 */
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public class AssignmentStructure
    {
        public object instance;
        public bool iscall;
        public bool isfbcall;
        public FbdNode node;
        public ArgumentStructure[] args;
    }
}
