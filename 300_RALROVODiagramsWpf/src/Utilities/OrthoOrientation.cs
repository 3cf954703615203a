/*
 * Horizontal, vertical, or both orientations.
 */
using RALROVO.Diagrams.Wpf.ActionsBase;
using RALROVO.Qweb.Base;
using RALROVO.Qweb.Base.Persistence;
using System.Windows;

namespace RALROVO.Diagrams.Wpf.Utilities
{
    public enum OrthoOrientation
    {
        /// <summary>
        /// Unset fields default to HORIZONTAL, the zero value.
        /// </summary>
        HORIZONTAL, VERTICAL, HORIZONTAL_VERTICAL
    }
}
