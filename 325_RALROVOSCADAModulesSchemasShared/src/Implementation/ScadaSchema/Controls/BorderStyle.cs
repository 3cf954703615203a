/*
 * Lists the six border looks, from simple and raised to lowered, flat variants and none.
 */
using RALROVO.Core.Persistence.Serialization;


namespace RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls
{
    public enum BorderStyle
    {
        vision1Simple,
        vision1Raised,
        vision1FlatRaised,
        vision1None,
        vision1Lowered,
        vision1FlatLowered,
    }
}
