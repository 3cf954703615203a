/*
 * Holds the 32-bit section markers that TextParserDriverSectionCreator maps to the local, web and
 * file-channel sections.
 */
namespace RALROVO.SharkPLC.ExecutableImage.Net.TextParser
{
    public static class Constants
    {
        public const uint Marker_Net_TextParser_Local = 0x4E44464C;
        public const uint Marker_Net_TextParser_Web = 0x4E444657;
        public const uint Marker_Net_FileChannel = 0x4E444346;
    }
}
