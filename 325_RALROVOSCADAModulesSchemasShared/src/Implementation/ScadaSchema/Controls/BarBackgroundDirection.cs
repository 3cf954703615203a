/*
 * Lists the four edges from which a bar background can be filled.
 */
using RALROVO.Core.Persistence.Serialization;


namespace RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls
{
    public enum BarBackgroundDirection
    {
        FromBottom,
        FromTop,
        FromRight,
        FromLeft,
    }
}
