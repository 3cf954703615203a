/*
 * Holds the data for one last-value check. The stored value attinst is compared with the argument,
 * and assignments run when they differ.
 */
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public class LastValsStructure
    {
        public FieldDefinition attinst;
        public FieldDefinition arginst;
        public FbdPort argport;
        public string argindex;
        public IEnumerable<AssignmentStructure> assignments;
    }
}
