/*
 * Bit flags naming default actions, combinable with bitwise OR.
 */
using System;
using RALROVO.Commons;
using RALROVO.Diagrams.Wpf.ActionsBase;
using RALROVO.Diagrams.Wpf;

namespace RALROVO.Diagrams.Wpf.ActionsBase.DefaultActionsImplementation
{
    [Flags]
    public enum DefaultActions
    {
        Move = 1,
        Delete = 2,
        Zoom = 4,
        Resize = 8,
        /// <summary>
        /// Takes bit 128, after Rotate's 64, despite its place here.
        /// </summary>
        RubberBand = 128,
        Select = 16,
        Scale = 32,
        Rotate = 64
    }

}
