/*
 * Lists the units for control coordinates; pixels are the only one.
 */
using RALROVO.Core.Persistence.Serialization;


namespace RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls
{
    public enum CoordinateUnits
    {
        Pixels
    }
}
