/*
 * Four compass directions plus NO_DIR_SPEC.
 */
using RALROVO.Diagrams.Wpf.ActionsBase;
using RALROVO.Qweb.Base;
using RALROVO.Qweb.Base.Persistence;
using System.Windows;

namespace RALROVO.Diagrams.Wpf.Utilities
{
    public enum OrthoDirection
    {
        /// <summary>
        /// Unset fields default to EAST, value zero, not NO_DIR_SPEC.
        /// </summary>
        EAST, WEST, SOUTH, NORTH, NO_DIR_SPEC
    }
}
