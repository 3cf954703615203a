/*
 * Lists the SCADA permission object kinds, with Unknown meaning the conditions did not match.
 */
namespace RALROVO.DS3.Shared.Extensions;

public enum ScadaAppPermObject
{
    Unknown = 0,
    System = 1,
    Domain = 2,
    Project = 3,
    Datapoint = 4,
    Chart = 5,
    Schema = 6
}
