using System.Windows;
using RALROVO.Diagrams.Graphs;
using RALROVO.Diagrams.Graphs.Wpf;
using RALROVO.Core.Nt;
using RALROVO.Core.Persistence;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Definitions.FbdModel
{
}
