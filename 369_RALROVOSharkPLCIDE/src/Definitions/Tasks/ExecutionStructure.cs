/*
 * Plain value structs that describe one statement per FBD node: the node and its id, flags for the
 * kind of call, its arguments, return value, temporaries and last values. Arguments and
 * temporaries tie back to FbdPort objects. As structs they copy by value, but a copy shares its
 * arrays and sequences with the source.
 */
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using System;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public struct ArgumentStructure
    {
        public FbdPort port;
        public bool isonchange;
        public FieldDefinition lastval;
        public string index;
        public bool iscall;
        public bool ismethod;
        public bool isfb;
        public string argconst;
        public FieldDefinition arginst;
        public FbdPort argport;
        public string argindex;
        public bool isnegated;
    }

    public struct StatementStructure
    {
        public FbdNode node;
        public Guid nodeId;
        public bool iscall;
        public bool ismethodcall;
        public bool isfbcall;
        public bool isretvalinstance;
        public object instance;
        public ArgumentStructure[] allargs;
        public ArgumentStructure[] args;
        /// <summary>
        /// Lazy, so the return-value field is built only when it is first read.
        /// </summary>
        public Lazy<FieldDefinition> retval;
        public IEnumerable<TemporaryVariableStructure> temps;
        public IEnumerable<LastValsStructure> lastvals;
    }

    /// <summary>
    /// Pairs a temporary field with the port it serves.
    /// </summary>
    public struct TemporaryVariableStructure
    {
        public FieldDefinition temp;
        public FbdPort p;
    }

}
