/*
 * Four sides: left, right, top, bottom; an unset value reads LEFT.
 */
using RALROVO.Diagrams.Wpf.ActionsBase;
using RALROVO.Qweb.Base;
using RALROVO.Qweb.Base.Persistence;
using System.Windows;

namespace RALROVO.Diagrams.Wpf.Utilities
{
    public enum Side
    {
        LEFT, RIGHT, TOP, BOTTOM
    }
}
