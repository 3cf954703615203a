/*
 * Combinable font style flags. Regular is 1, not 0, so Bold | Italic is 6.
 */
using System;

namespace RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls
{
    [Flags]
    public enum FontStyle
    {
        Regular = 1,
        Italic = 2,
        Bold = 4,
        Underline = 8,
        Strikeout = 16
    }
}
