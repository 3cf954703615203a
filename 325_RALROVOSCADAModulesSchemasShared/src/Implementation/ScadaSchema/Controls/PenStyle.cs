/*
 * Lists pen patterns for lines and outlines, from solid through dashed and dotted to clear and
 * inside-frame.
 */
using RALROVO.Core.Persistence.Serialization;


namespace RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls
{
    public enum PenStyle
    {
        psSolid,
        psDash,       // __ __ 
        psDot,        // _  _
        psDashDot,    // _ _ _ _
        psDashDotDot, // _ _ _ _
        psClear,
        psInsideFrame
    }
}
