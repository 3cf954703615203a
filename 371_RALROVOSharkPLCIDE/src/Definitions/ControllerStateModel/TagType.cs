/*
 * Defines three tag kinds whose implicit values are 0, 1 and 2 in declaration order.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel
{
    public enum TagType
    {
        Opening,
        Closing,
        Normal
    }
}
