/*
 * Four kinds numbered 0 to 3; NonKey is zero and the default.
 */
namespace RALROVO.SharkPLC.ExecutableImage.History;

public enum MetadataType
{
    NonKey = 0x0000,
    Key = 0x0001,
    System = 0x0002,
    Reserved = 0x0003
}
