/*
 * Lists fill patterns: solid, clear, and hatched with horizontal, vertical, diagonal or crossed
 * lines.
 */
using RALROVO.Core.Persistence.Serialization;


namespace RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls
{
    public enum BrushStyle
    {
        bsSolid,
        bsClear,
        bsHorizontal,
        bsVertical,
        bsFDiagonal, // '/' diagonal
        bsBDiagonal, // '\' diagonal
        bsCross,     // '+' diagonal
        bsDiagCross, // 'x' diagonal
    }
}
