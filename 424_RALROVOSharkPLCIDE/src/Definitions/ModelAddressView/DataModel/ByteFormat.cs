/*
 * How a byte is shown: custom (0, the default), binary or hexadecimal.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.ModelAddressView.DataModel
{
    public enum ByteFormat
    {
        Custom = 0,
        Binary,
        Hexadecimal,
    }
}
