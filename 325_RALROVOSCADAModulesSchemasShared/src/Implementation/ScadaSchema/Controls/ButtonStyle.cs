/*
 * Lists the two visual styles a button can be drawn in.
 */
using RALROVO.Core.Persistence.Serialization;


namespace RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls
{
    public enum ButtonStyle
    {
        JalmeDorVision,
        Cymerex
    }
}
