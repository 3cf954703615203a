/*
 * Two-valued enum choosing whether a note carries text or an image; Text is the zero default.
 */
using RALROVO.Diagrams.Graphs;
using RALROVO.Diagrams.Graphs.Wpf;
using RALROVO.Diagrams.Wpf;
using RALROVO.SharkPLC.Compiler.Parsing;
using RALROVO.SharkPLC.IDE.Definitions.FbdEditor;
using RALROVO.Core.Nt;
using RALROVO.Core.Persistence;

namespace RALROVO.SharkPLC.IDE.Definitions.FbdModel
{
    public enum FbdNoteType
    {
        Text,
        Image
    }
}
