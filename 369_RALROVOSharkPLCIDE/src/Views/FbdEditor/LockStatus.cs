/*
 * Three-state lock flag in which None, the zero default, stays distinct from an explicit Unlocked
 * or Locked.
 */
using RALROVO.Diagrams.Graphs;
using RALROVO.Diagrams.Graphs.Wpf;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using Microsoft.Practices.Composite.Presentation.Regions;
using System.Windows;
using System.Windows.Controls;

namespace RALROVO.SharkPLC.IDE.Views.FbdEditor
{
    public enum LockStatus
    {
        None,
        Unlocked,
        Locked
    }
}
