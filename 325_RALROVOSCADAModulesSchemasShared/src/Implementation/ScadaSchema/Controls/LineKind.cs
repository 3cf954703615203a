/*
 * Lists the line shapes: a single line, a polyline, or a pipe.
 */
using RALROVO.Core.Persistence.Serialization;


namespace RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls
{
    public enum LineKind
    {
        Line,
        Poly,
        Pipe
    }
}
