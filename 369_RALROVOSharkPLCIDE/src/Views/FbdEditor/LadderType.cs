/*
 * Three-valued side marker, None, Left or Right, with None as the zero default.
 */
using System.Windows;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;

namespace RALROVO.SharkPLC.IDE.Views.FbdEditor
{
    public enum LadderType
    {
        None,
        Left,
        Right
    }
}
