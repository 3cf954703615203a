/*
 * Holds two strings: a source file path and the path it takes inside a zip archive.
 */
namespace RALROVO.Core.Archives;

public struct ZipDefinitionItem
{
    public string FullPathFileName;
    public string PathInZip;
}
